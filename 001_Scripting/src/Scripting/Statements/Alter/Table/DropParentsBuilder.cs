using DatabaseObjects;
using Utils;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table;

/// <summary>
/// Builds one NO INHERIT item per dropped parent, comma-separated, e.g. "NO INHERIT a, NO INHERIT
/// b". An empty list returns the clause node with no children.
/// </summary>
internal class DropParentsBuilder : ClauseBuilder<DropParentsDifference>
{
    public DropParentsBuilder()
        : base(NonTerminalType.TABLE_PARENT_TABLES)
    {
    }
    
    protected override Node BuildClause(DropParentsDifference parentsToDrop)
    {
        for (var i = 0; i < parentsToDrop.ParentsToDrop.Count; ++i)
        {
            // A comma goes only between items, never before the first.
            if (i > 0)
                ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
            var parent = parentsToDrop.ParentsToDrop[i];
            // Each parent is wrapped in its own ALTER_TABLE_INHERIT clause, not added straight to
            // the list node.
            var alterClause = NodeFactory.CreateClause(NonTerminalType.ALTER_TABLE_INHERIT);
            alterClause.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.NO, KeyWords.INHERIT),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(parent)));
            ClauseTypeNode.AddChild(alterClause);
        }

        return ClauseTypeNode;
    }
}
