/*
 * Builds the option list inside the parentheses of a range type definition. SUBTYPE is always
 * written, and up to four optional items follow it.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class RangeOptionsClause : ClauseBuilder<IRange>
    {
        public RangeOptionsClause() : base(NonTerminalType.RANGE_OPTIONS)
        {
        }

        protected override Node BuildClause(IRange range)
        {
            // SUBTYPE is always written first and has no leading comma, so it anchors the list and
            // every later item can start with a comma.
            ClauseTypeNode.AddChild(
                NodeFactory.CreateExpression(KeyWords.SUBTYPE, NodeFactory.CreateIdentifierNode(range.SubType))
            );

            // Each remaining item is added only when its string is non-empty, in the fixed order
            // SUBTYPE_OPCLASS, COLLATION, CANONICAL, SUBTYPE_DIFF. For example, with only
            // Collation set, the list is the subtype, then a comma and the COLLATION item.
            if (!string.IsNullOrEmpty(range.SubOpc))
            {
                ClauseTypeNode.AddChildren(
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                    NodeFactory.CreateExpression(KeyWords.SUBTYPE_OPCLASS, NodeFactory.CreateIdentifierNode(range.SubOpc))
                );
            }

            if (!string.IsNullOrEmpty(range.Collation))
            {
                ClauseTypeNode.AddChildren(
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                    NodeFactory.CreateExpression(KeyWords.COLLATION, NodeFactory.CreateIdentifierNode(range.Collation))
                );
            }

            if (!string.IsNullOrEmpty(range.Canonical))
            {
                ClauseTypeNode.AddChildren(
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                    NodeFactory.CreateExpression(KeyWords.CANONICAL, NodeFactory.CreateIdentifierNode(range.Canonical))
                );
            }

            if (!string.IsNullOrEmpty(range.SubDiff))
            {
                ClauseTypeNode.AddChildren(
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                    NodeFactory.CreateExpression(KeyWords.SUBTYPE_DIFF, NodeFactory.CreateIdentifierNode(range.SubDiff))
                );
            }

            // The same node is returned with all the appended items, whose number depends on how
            // many optional strings were set.
            return ClauseTypeNode;
        }
    }
}
