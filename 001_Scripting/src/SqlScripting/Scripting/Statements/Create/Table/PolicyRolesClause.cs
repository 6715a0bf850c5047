/*
 * Builds the optional TO role list of a policy, rendering each role name through
 * NameableIdentifierBuilder.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class PolicyRolesClause : ClauseBuilder<IPolicy>
    {
        public PolicyRolesClause() : base(NonTerminalType.POLICY_ROLES)
        {
        }

        protected override Node BuildClause(IPolicy policy)
        {
            // Only a list holding exactly one role named PUBLIC, matched case-sensitively, is left
            // out. For example, [PUBLIC, app] still writes TO PUBLIC, app.
            if (policy.ToRoles.Count == 1 && policy.ToRoles[0].Name == "PUBLIC")
            {
                return ClauseTypeNode;
            }

            ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.TO),
                new NameableIdentifierBuilder<IRoleName>().Build(policy.ToRoles[0])
            );

            // The first role follows TO. Each later role is preceded by a comma, so n roles
            // produce n-1 commas.
            for (int i = 1; i < policy.ToRoles.Count; i++)
            {
                ClauseTypeNode.AddChildren(
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
            new NameableIdentifierBuilder<IRoleName>().Build(policy.ToRoles[i])
                );
            }
            return ClauseTypeNode;
        }
    }
}
