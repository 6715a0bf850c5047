/*
 * Builds the optional RIGHTARG item of an operator definition from the operator's right operand
 * type.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;


namespace Scripting.Statements.Create.Table
{
    public class OperatorRightArgClause : ClauseBuilder<IOperator>
    {
        public OperatorRightArgClause() : base(NonTerminalType.OPERATOR_RIGHTARG)
        {
        }

        protected override Node BuildClause(IOperator oper)
        {
            // A null right type leaves the node empty. Otherwise the type name goes through
            // NameUtils.GetDatatypeCommonName and is emitted after a comma as a RIGHTARG
            // expression.
            if (oper.RightType == null)
            {
                return ClauseTypeNode;
            }

            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                NodeFactory.CreateExpression(KeyWords.RIGHTARG, NodeFactory.CreateIdentifierNode(NameUtils.GetDatatypeCommonName(oper.RightType.Name)))
            );
        }
    }
}
