/*
 * Emits one GRANT statement for each access-control entry of a domain, each gathered as a
 * DOMAIN_PRIVILEGE child of the DOMAIN_PRIVILEGES clause node. Each statement lists that entry's
 * privilege names, then ON DOMAIN, the domain name, TO and the grantee, and ends with a semicolon.
 * The ScriptingOptions given at construction can suppress all of them.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class GrantDomainPrivilegesBuilder : ClauseBuilder<IDomain>
    {
        public GrantDomainPrivilegesBuilder(ScriptingOptions scriptingOptions) : base(NonTerminalType.DOMAIN_PRIVILEGES)
        {
            ScriptingOptions = scriptingOptions;
        }
        ScriptingOptions ScriptingOptions { get; }
        protected override Node BuildClause(IDomain domain)
        {
            // When privileges are ignored, or the list is null or empty, the clause node is
            // returned with no children.
            if (!ScriptingOptions.IgnorePrivileges && domain.Privileges != null && domain.Privileges.Count > 0)
            {
                foreach (var acl in domain.Privileges)
                {
                    Node node = NodeFactory.CreateClause(NonTerminalType.DOMAIN_PRIVILEGE)
                        .AddChildren(
                            NodeFactory.CreateKeywordNode(KeyWords.GRANT)
                        );

                    // Commas go only between names: privileges A and B give GRANT A , B. An entry
                    // with no privileges gives GRANT followed directly by ON DOMAIN.
                    for (var i = 0; i < acl.Privileges.Count; i++)
                    {
                        if (i > 0)
                            node.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

                        node.AddChild(NodeFactory.CreateIdentifierNode(acl.Privileges[i].Name));
                    }
                    node.AddChildren(
                            NodeFactory.CreateKeywordNode(KeyWords.ON, KeyWords.DOMAIN),
                            NodeFactory.CreateIdentifierNode(NameUtils.GetName(domain)),
                            NodeFactory.CreateKeywordNode(KeyWords.TO),
                            NodeFactory.CreateIdentifierNode(NameUtils.GetName(acl.Grantee)),
                            NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON)
                        );

                    // Each grant is kept as its own statement with its own semicolon, rather than
                    // merged into one.
                    ClauseTypeNode.AddChild(node);
                }
            }
            return ClauseTypeNode;
        }
    }
}
