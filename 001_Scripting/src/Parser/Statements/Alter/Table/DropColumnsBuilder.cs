/*
 * Builds the DROP_COLUMNS clause with one DROP COLUMN <name> group for each entry of
 * ColumnsToDrop. All the groups are appended to ClauseTypeNode.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    internal class DropColumnsBuilder() : ClauseBuilder<IDropColumnDifference>(NonTerminalType.DROP_COLUMNS)
    {
        protected override ParseTree.Node BuildClause(IDropColumnDifference dropColumnDifference)
        {
            for (int i = 0; i < dropColumnDifference.ColumnsToDrop.Count; i++)
            {
                // A comma goes before every group except the first. Three columns a, b and c give
                // DROP COLUMN a, DROP COLUMN b, DROP COLUMN c.
                if (i > 0)
                    ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

                ClauseTypeNode.AddChild(NodeFactory.CreateKeywordNode(KeyWords.DROP, KeyWords.COLUMN));

                ClauseTypeNode.AddChild(NodeFactory.CreateIdentifierNode(NameUtils.GetName(dropColumnDifference.ColumnsToDrop[i].Name)));
            }

            // An empty ColumnsToDrop skips the loop and returns the clause node with no children.
            return ClauseTypeNode;
        }
    }
}
