/*
 * Builds the optional WITH CHECK clause of a policy from its check expression text.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class PolicyWithCheckClause : ClauseBuilder<IPolicy>
    {
        public PolicyWithCheckClause() : base(NonTerminalType.POLICY_CHECK)
        {
        }

        protected override Node BuildClause(IPolicy policy)
        {
            // A null or empty Check leaves the node empty. Otherwise a single keyword node holding
            // both WITH and CHECK is followed by the expression inside parentheses, in the same
            // shape as the USING clause.
            if (string.IsNullOrEmpty(policy.Check))
            {
                return ClauseTypeNode;
            }

            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.WITH, KeyWords.CHECK),
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS),
                    NodeFactory.CreateValueExpression(policy.Check),
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS)
                );
        }
    }
}
