using DatabaseObjects;
using Utils;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table.Builders.TableDefinition;

namespace Scripting.Statements.Alter.Table;

/// <summary>
/// Adds each unique constraint as its own ADD item, comma-separated, e.g. "ADD &lt;c1&gt;, ADD
/// &lt;c2&gt;". An empty list returns the clause node with no children.
/// </summary>
internal class AddUniqueConstraintsBuilder : ClauseBuilder<AddUniqueConstraintsDifference>
{
    public AddUniqueConstraintsBuilder()
        : base(NonTerminalType.TABLE_CONSTRAINTS)
    {
    }

    protected override Node BuildClause(AddUniqueConstraintsDifference constraints)
    {
        for (var i = 0; i < constraints.ConstraintsToAdd.Count; ++i)
        {
            // A comma goes before every item except the first, so there is none before the first
            // or after the last.
            if (i > 0)
                ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
            var constraint = constraints.ConstraintsToAdd[i];
            // Every constraint gets its own ADD keyword in front of its definition.
            ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.ADD),
                new UniqueConstraintBuilder().Build(constraint));
        }

        return ClauseTypeNode;
    }
}
