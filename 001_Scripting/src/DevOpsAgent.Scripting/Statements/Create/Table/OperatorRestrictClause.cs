/*
 * Builds the optional RESTRICT item of an operator definition from the name of the operator's
 * Restrict object.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;


namespace Scripting.Statements.Create.Table
{
    public class OperatorRestrictClause : ClauseBuilder<IOperator>
    {
        public OperatorRestrictClause() : base(NonTerminalType.OPERATOR_RESTRICT)
        {
        }

        protected override Node BuildClause(IOperator oper)
        {
            // A null Restrict leaves the node with no children. Otherwise a comma and then a
            // RESTRICT expression with the name are appended, matching the other optional items of
            // the operator.
            if (oper.Restrict == null)
            {
                return ClauseTypeNode;
            }

            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                NodeFactory.CreateExpression(KeyWords.RESTRICT, NodeFactory.CreateIdentifierNode(oper.Restrict.Name))
            );
        }
    }
}
