/*
 * Builds the optional LEFTARG item of an operator definition from the operator's left operand
 * type.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;


namespace Scripting.Statements.Create.Table
{
    public class OperatorLeftArgClause : ClauseBuilder<IOperator>
    {
        public OperatorLeftArgClause() : base(NonTerminalType.OPERATOR_LEFTARG)
        {
        }

        protected override Node BuildClause(IOperator oper)
        {
            // A null left type leaves the node empty. Otherwise the type name goes through
            // NameUtils.GetDatatypeCommonName and is emitted after a comma as a LEFTARG
            // expression.
            if (oper.LeftType == null)
            {
                return ClauseTypeNode;
            }

            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                NodeFactory.CreateExpression(KeyWords.LEFTARG, NodeFactory.CreateIdentifierNode(NameUtils.GetDatatypeCommonName(oper.LeftType.Name)))
            );
        }
    }
}
