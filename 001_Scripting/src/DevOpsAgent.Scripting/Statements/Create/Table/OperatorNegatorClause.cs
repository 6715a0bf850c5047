/*
 * Builds the optional NEGATOR item of an operator definition from the name of the operator's
 * Negator object.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;


namespace Scripting.Statements.Create.Table
{
    public class OperatorNegatorClause : ClauseBuilder<IOperator>
    {
        public OperatorNegatorClause() : base(NonTerminalType.OPERATOR_NEGATOR)
        {
        }

        protected override Node BuildClause(IOperator oper)
        {
            // A null Negator leaves the clause node empty. Otherwise a comma and a NEGATOR
            // expression with the name are appended, so some earlier item must open the list.
            if (oper.Negator == null)
            {
                return ClauseTypeNode;
            }

            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                NodeFactory.CreateExpression(KeyWords.NEGATOR, NodeFactory.CreateIdentifierNode(oper.Negator.Name))
            );
        }
    }
}
