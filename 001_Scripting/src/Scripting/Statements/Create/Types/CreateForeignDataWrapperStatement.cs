/*
 * Scripts CREATE FOREIGN DATA WRAPPER. It writes the name, a HANDLER or NO HANDLER clause, a
 * VALIDATOR or NO VALIDATOR clause and the terminator, then one GRANT statement for each
 * access-control entry. The handler and validator builders always emit something: a blank function
 * name becomes the explicit NO form. Options default to a fresh ScriptingOptions when none are
 * passed, and among the builders here only the grant builder reads them.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class CreateForeignDataWrapperStatement : Statement<IForeignDataWrapper>
    {
        /// <summary>
        /// The options parameter is optional here, unlike in the foreign table and enum statements;
        /// null becomes default options before it reaches GrantFdwPrivilegesBuilder.
        /// </summary>
        public CreateForeignDataWrapperStatement(ScriptingOptions scriptingOptions = null) :
            base(new ClauseBuilder<IForeignDataWrapper>[]
            {
                  new KeywordBuilder<IForeignDataWrapper>(KeyWords.CREATE),
                  new KeywordBuilder<IForeignDataWrapper>(KeyWords.FOREIGN_DATA_WRAPPER),
                  new NameableIdentifierBuilder<IForeignDataWrapper>(),
                  new HandlerClause(),
                  new ValidatorClause(),
                  new StatementTerminatorBuilder<IForeignDataWrapper>(),
                  new GrantFdwPrivilegesBuilder(scriptingOptions??new ScriptingOptions())
            })
        { }
    }

    public class GrantFdwPrivilegesBuilder : ClauseBuilder<IForeignDataWrapper>
    {
        /// <summary>
        /// Stores the options that are checked each time the clause is built.
        /// </summary>
        public GrantFdwPrivilegesBuilder(ScriptingOptions scriptingOptions) : base(NonTerminalType.FDW_PRIVILEGES) => ScriptingOptions = scriptingOptions;
        ScriptingOptions ScriptingOptions { get; }
        protected override Node BuildClause(IForeignDataWrapper fdw)
        {
            // When privileges are ignored, or the list is null or empty, the clause node is
            // returned with no children.
            if (!ScriptingOptions.IgnorePrivileges && fdw.Privileges != null && fdw.Privileges.Count > 0)
            {
                foreach (var acl in fdw.Privileges)
                {
                    // Each entry gets its own FDW_PRIVILEGE clause under the FDW_PRIVILEGES node,
                    // so the grants remain separate statements.
                    Node node = NodeFactory.CreateClause(NonTerminalType.FDW_PRIVILEGE)
                       .AddChildren(
                           NodeFactory.CreateKeywordNode(KeyWords.GRANT)
                        );

                    // Names are separated by commas: two privileges give GRANT, name, comma, name.
                    // An entry with no privileges gives GRANT followed directly by ON.
                    for (var i = 0; i < acl.Privileges.Count; i++)
                    {
                        if (i > 0)
                            node.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

                        node.AddChild(NodeFactory.CreateIdentifierNode(acl.Privileges[i].Name));
                    }
                    // ON FOREIGN DATA WRAPPER is a single combined keyword node. It is followed by
                    // the wrapper name from NameUtils.GetName, TO, the grantee's name and a
                    // semicolon.
                    node.AddChildren(
                            NodeFactory.CreateKeywordNode(KeyWords.ON, KeyWords.FOREIGN_DATA_WRAPPER),
                            NodeFactory.CreateIdentifierNode(NameUtils.GetName(fdw)),
                            NodeFactory.CreateKeywordNode(KeyWords.TO),
                            NodeFactory.CreateIdentifierNode(NameUtils.GetName(acl.Grantee)),
                            NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON)
                        );

                    ClauseTypeNode.AddChild(node);
                }
            }
            return ClauseTypeNode;
        }
    }
    public class ValidatorClause : ClauseBuilder<IForeignDataWrapper>
    {
        public ValidatorClause() : base(NonTerminalType.FDW_VALIDATOR) { }
        protected override Node BuildClause(IForeignDataWrapper fdw)
        {
            // A blank validator returns the NO VALIDATOR keyword node itself, in place of the
            // FDW_VALIDATOR clause node.
            if (string.IsNullOrWhiteSpace(fdw.ValidatorFunction))
            {
                return NodeFactory.CreateKeywordNode(KeyWords.NO, KeyWords.VALIDATOR);
            }
            // The validator function name is written as an identifier node exactly as stored.
            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.VALIDATOR),
                NodeFactory.CreateIdentifierNode(fdw.ValidatorFunction)
            );
        }
    }

    public class HandlerClause : ClauseBuilder<IForeignDataWrapper>
    {
        public HandlerClause() : base(NonTerminalType.FDW_HANDLER)
        {
        }
        protected override Node BuildClause(IForeignDataWrapper fdw)
        {
            // The same rule as for the validator applies: a blank handler yields NO HANDLER in
            // place of the clause node, and a named one yields HANDLER followed by its identifier.
            if (string.IsNullOrWhiteSpace(fdw.HandlerFunction))
            {
                return NodeFactory.CreateKeywordNode(KeyWords.NO, KeyWords.HANDLER);
            }
            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.HANDLER),
                NodeFactory.CreateIdentifierNode(fdw.HandlerFunction)
            );
        }
    }
}
