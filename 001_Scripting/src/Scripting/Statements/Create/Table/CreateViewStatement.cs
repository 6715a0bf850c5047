/*
 * Defines CREATE VIEW as a parse tree built by an ordered list of clause builders, plus the
 * view-specific builders it uses. The constructor's order is the token order of the output. The
 * query and check-option builders split the terminator between them: the query ends the statement
 * only when there is no check option. The owner and grant clauses read the given options, and each
 * gets a fresh default ScriptingOptions when null is passed.
 */
using System;
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table {
    public class CreateViewStatement : Statement<IView> {

        /// <summary>
        /// The lambda captures orReplace, so OR REPLACE appears only when the caller passes true.
        /// </summary>
        public CreateViewStatement(ScriptingOptions scriptingOptions=null, bool orReplace=false) : base(
            new KeywordBuilder<IView>(KeyWords.CREATE),
            new KeywordBuilder<IView>(KeyWords.ORREPLACE, _ => orReplace),
            new KeywordBuilder<IView>( KeyWords.VIEW),
            new NameableIdentifierBuilder<IView>(),
            new SecurityBarrierClause(),
            new KeywordBuilder<IView>(KeyWords.AS),
            new QueryClauseBuilder(),
            new CheckOptionBuilder(),
            new AlterOwner<IView>(scriptingOptions??new ScriptingOptions(), KeyWords.VIEW, t => t.Owner),
            new GrantViewPrivilegesBuilder(scriptingOptions??new ScriptingOptions()),
            new CommentOnObjectBuilder<IView>( _ => KeyWords.VIEW)
        ) {
        }
    }

    /// <summary>
    /// Puts one VIEW_PRIVILEGE child per ACL entry under a single VIEW_PRIVILEGES node, and each
    /// child forms a complete GRANT ... ; statement of its own.
    /// </summary>
    public class GrantViewPrivilegesBuilder : ClauseBuilder<IView> {
        public GrantViewPrivilegesBuilder(ScriptingOptions scriptingOptions) : base(NonTerminalType.VIEW_PRIVILEGES) {
            ScriptingOptions = scriptingOptions;
        }

        private ScriptingOptions ScriptingOptions { get; }

        protected override Node BuildClause(IView view) {

            // When privileges are ignored, or the list is null or empty, the clause node comes
            // back with no children.
            if( !ScriptingOptions.IgnorePrivileges && view.Privileges != null && view.Privileges.Count > 0 ) {
                foreach( var acl in view.Privileges ) {
                    var node = NodeFactory.CreateClause(NonTerminalType.VIEW_PRIVILEGE).AddChildren(
                        NodeFactory.CreateKeywordNode(KeyWords.GRANT)
                    );
                    // A comma node goes before every privilege name except the first, so [SELECT,
                    // UPDATE] yields SELECT, comma, UPDATE.
                    for(int i=0;i<acl.Privileges.Count;i++) {
                        if( i > 0 ) {
                            node.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA, ""));
                        }
                        node.AddChild(NodeFactory.CreateIdentifierNode(acl.Privileges[i].Name));
                    }
                    node.AddChildren(
                        NodeFactory.CreateKeywordNode(KeyWords.ON, KeyWords.TABLE),
                        NodeFactory.CreateIdentifierNode(NameUtils.GetName(view)), 
                        NodeFactory.CreateKeywordNode(KeyWords.TO),
                        NodeFactory.CreateIdentifierNode(NameUtils.GetName(acl.Grantee)),
                        NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON, "")
                    );
                    ClauseTypeNode.AddChild(node);
                }
            }

            return ClauseTypeNode;
        }
    }

    /// <summary>
    /// Emits WITH ( security_barrier ) only when the view's SecurityBarrier flag is set; otherwise
    /// it returns the empty clause node.
    /// </summary>
    public class SecurityBarrierClause : ClauseBuilder<IView> {
        public SecurityBarrierClause() : base(NonTerminalType.VIEW_SECURITY_BARRIER) {
        }

        protected override Node BuildClause(IView view) {
            if (!view.SecurityBarrier)
                return ClauseTypeNode;

            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.WITH),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS, ""),
                NodeFactory.CreateIdentifierNode("security_barrier"),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS, ""));
        }
    }

    /// <summary>
    /// Writes WITH [LOCAL] CHECK OPTION followed by the statement terminator. QueryClauseBuilder
    /// leaves out its own terminator in exactly this case, so one semicolon ends the CREATE VIEW.
    /// </summary>
    public class CheckOptionBuilder : ClauseBuilder<IView> {

        public CheckOptionBuilder() : base(NonTerminalType.VIEW_CHECK_OPTION) {
        }

        protected override Node BuildClause(IView view) {
            if(view.CheckOptionType == ViewCheckOption.None)
                return ClauseTypeNode;

            ClauseTypeNode.AddChild(NodeFactory.CreateKeywordNode(KeyWords.WITH));

            // Only Local adds the LOCAL keyword; other non-None values give WITH CHECK OPTION.
            if( view.CheckOptionType == ViewCheckOption.Local ) {
                ClauseTypeNode.AddChild(NodeFactory.CreateKeywordNode(KeyWords.LOCAL));
            }

            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.CHECK, KeyWords.OPTION),
                new StatementTerminatorBuilder<IView>().Build(view)
            );

        }
    }

    public class QueryClauseBuilder : ClauseBuilder<IView> {

        public QueryClauseBuilder() : base(NonTerminalType.VIEW_QUERY) {
        }

        protected override Node BuildClause(IView view) {

            bool createWithCheck = view.CheckOptionType != ViewCheckOption.None;

            // RawQuery is used when it has non-whitespace text, otherwise Query, the same rule as
            // the plain-text writers.
            string query = !String.IsNullOrWhiteSpace(view.RawQuery) ? view.RawQuery : view.Query;

            // Trailing whitespace and semicolons are removed, so the statement's single terminator
            // comes only from a builder; the query text goes in unchanged as one terminal node.
            ClauseTypeNode.AddChild(NodeFactory.CreateTerminal(query.TrimEnd().TrimEnd(';')));

            if( !createWithCheck ) {
                ClauseTypeNode.AddChild(new StatementTerminatorBuilder<IView>().Build(view));
            }

            return ClauseTypeNode;
        }
    }
}
