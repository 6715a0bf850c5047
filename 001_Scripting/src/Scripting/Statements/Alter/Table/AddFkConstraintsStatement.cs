/*
 * Turns the foreign-key constraints listed in the difference into the constraint list of an ALTER
 * TABLE. Each entry is ADD followed by the definition that ForeignKeyConstraintBuilder produces,
 * and all entries are appended to the inherited ClauseTypeNode.
 */
using DatabaseObjects;
using Utils;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table.Builders.TableDefinition;

namespace Scripting.Statements.Alter.Table;

internal class AddFkConstraintsBuilder : ClauseBuilder<AddFkConstraintsDifference>
{
    public AddFkConstraintsBuilder()
        : base(NonTerminalType.TABLE_CONSTRAINTS)
    {
    }

    protected override Node BuildClause(AddFkConstraintsDifference constraints)
    {
        for (var i = 0; i < constraints.ConstraintsToAdd.Count; ++i)
        {
            // A comma goes before every entry except the first, so two constraints give ADD fk1 ,
            // ADD fk2 with no trailing comma. An empty list adds nothing.
            if (i > 0)
                ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
            var constraint = constraints.ConstraintsToAdd[i];
            ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.ADD),
                new ForeignKeyConstraintBuilder().Build(constraint));
        }

        return ClauseTypeNode;
    }
}
