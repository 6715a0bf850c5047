/*
 * Builds the optional JOIN item of an operator definition from the name of the operator's Join
 * object.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;


namespace Scripting.Statements.Create.Table
{
    public class OperatorJoinClause : ClauseBuilder<IOperator>
    {
        public OperatorJoinClause() : base(NonTerminalType.OPERATOR_JOIN)
        {
        }

        protected override Node BuildClause(IOperator oper)
        {
            // A null Join leaves the clause node empty. Otherwise a comma and then a JOIN
            // expression with the name are appended, in the same shape as the other optional
            // operator items.
            if (oper.Join == null)
            {
                return ClauseTypeNode;
            }

            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                NodeFactory.CreateExpression(KeyWords.JOIN, NodeFactory.CreateIdentifierNode(oper.Join.Name))
            );
        }
    }
}
