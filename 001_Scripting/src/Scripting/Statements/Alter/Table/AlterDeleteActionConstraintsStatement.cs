/*
 * Changes foreign-key delete actions inside one ALTER TABLE clause. Each constraint to drop
 * becomes DROP CONSTRAINT name followed by a comma. The additions are then built by a new
 * AddFkConstraintsBuilder and nested as a child of ClauseTypeNode.
 */
using DatabaseObjects;
using Utils;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table;

internal class AlterDeleteActionConstraintsBuilder : ClauseBuilder<AlterDeleteActionDifference>
{
    public AlterDeleteActionConstraintsBuilder()
        : base(NonTerminalType.TABLE_CONSTRAINTS)
    {
    }

    protected override Node BuildClause(AlterDeleteActionDifference constraints)
    {
        for (var i = 0; i < constraints.ConstraintsToDrop.Count; ++i)
        {
            
            // The comma after each drop separates it from whatever comes next, either another drop
            // or the first ADD entry.
            var constraint = constraints.ConstraintsToDrop[i];
            ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.DROP, KeyWords.CONSTRAINT),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(constraint.Name)),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
        }
        ClauseTypeNode.AddChild(new AddFkConstraintsBuilder().Build(new AddFkConstraintsDifference { ConstraintsToAdd = constraints.ConstraintsToAdd }));
        return ClauseTypeNode;
    }
}
