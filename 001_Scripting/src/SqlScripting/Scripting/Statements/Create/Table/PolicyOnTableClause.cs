/*
 * Builds the required ON clause of a policy, reusing NameableIdentifierBuilder to render the
 * policy's table name as a nested node.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table;

namespace Scripting.Statements.Create.Table
{
    public class PolicyOnTableClause : ClauseBuilder<IPolicy>
    {
        public PolicyOnTableClause() : base(NonTerminalType.POLICY_TABLE)
        {
        }

        protected override Node BuildClause(IPolicy policy)
        {
            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.ON),
                new NameableIdentifierBuilder<ITableName>().Build(policy.Table)
            );
        }
    }
}
