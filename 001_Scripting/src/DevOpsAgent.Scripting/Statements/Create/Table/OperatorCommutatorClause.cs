/*
 * Builds the optional COMMUTATOR item of an operator definition as a parse-tree clause node.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;


namespace Scripting.Statements.Create.Table
{
    public class OperatorCommutatorClause : ClauseBuilder<IOperator>
    {
        public OperatorCommutatorClause() : base(NonTerminalType.OPERATOR_COMMUTATOR)
        {
        }

        protected override Node BuildClause(IOperator oper)
        {
            // With no commutator, the clause node is returned with no children. Otherwise a
            // leading comma and a COMMUTATOR expression with the name are appended, so an earlier
            // item must precede this one in the list.
            if (oper.Commutator == null)
            {
                return ClauseTypeNode;
            }

            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                NodeFactory.CreateExpression(KeyWords.COMMUTATOR, NodeFactory.CreateIdentifierNode(oper.Commutator.Name))
            );
        }
    }
}
