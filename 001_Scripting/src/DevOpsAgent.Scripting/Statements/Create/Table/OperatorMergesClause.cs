/*
 * Builds the optional MERGES flag of an operator definition as a clause node.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;


namespace Scripting.Statements.Create.Table
{
    public class OperatorMergesClause : ClauseBuilder<IOperator>
    {
        public OperatorMergesClause() : base(NonTerminalType.OPERATOR_MERGES)
        {
        }

        protected override Node BuildClause(IOperator oper)
        {
            // When Merges is false, the node is returned with no children. When it is true, a
            // comma and the bare MERGES keyword are appended, with nothing after the keyword.
            if (!oper.Merges)
            {
                return ClauseTypeNode;
            }

            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                NodeFactory.CreateKeywordNode(KeyWords.MERGES)
            );
        }
    }
}
