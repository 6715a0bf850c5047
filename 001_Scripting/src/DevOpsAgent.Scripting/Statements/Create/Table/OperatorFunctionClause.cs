/*
 * Builds the required FUNCTION item of an operator definition. Unlike the optional operator items,
 * it adds no leading comma and does not check Function for null, so every operator passed here
 * needs one.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;


namespace Scripting.Statements.Create.Table
{
    public class OperatorFunctionClause : ClauseBuilder<IOperator>
    {
        public OperatorFunctionClause() : base(NonTerminalType.OPERATOR_FUNCTION)
        {
        }

        protected override Node BuildClause(IOperator oper)
        {
            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateExpression(KeyWords.FUNCTION, NodeFactory.CreateIdentifierNode(oper.Function.Name))
            );
        }
    }
}
