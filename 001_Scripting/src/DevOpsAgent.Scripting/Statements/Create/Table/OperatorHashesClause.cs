/*
 * Builds the optional HASHES flag of an operator definition as a clause node.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;


namespace Scripting.Statements.Create.Table
{
    public class OperatorHashesClause : ClauseBuilder<IOperator>
    {
        public OperatorHashesClause() : base(NonTerminalType.OPERATOR_HASHES)
        {
        }

        protected override Node BuildClause(IOperator oper)
        {
            // When Hashes is false, the clause node comes back with no children. When it is true,
            // a comma and the bare HASHES keyword are appended, with no value attached to it.
            if (!oper.Hashes)
            {
                return ClauseTypeNode;
            }

            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                NodeFactory.CreateKeywordNode(KeyWords.HASHES)
            );
        }
    }
}
