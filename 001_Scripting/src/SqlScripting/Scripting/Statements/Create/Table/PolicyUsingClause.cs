/*
 * Builds the optional USING clause of a policy from its row-filter expression text.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class PolicyUsingClause : ClauseBuilder<IPolicy>
    {
        public PolicyUsingClause() : base(NonTerminalType.POLICY_USING)
        {
        }

        protected override Node BuildClause(IPolicy policy)
        {
            // A null or empty Using leaves the clause node without children. Otherwise USING is
            // followed by the expression wrapped in parentheses. The expression goes in as a value
            // expression, so its text is not split or checked here.
            if (string.IsNullOrEmpty(policy.Using))
            {
                return ClauseTypeNode;
            }

            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.USING),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS),
                NodeFactory.CreateValueExpression(policy.Using),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS)
            );
        }
    }
}
