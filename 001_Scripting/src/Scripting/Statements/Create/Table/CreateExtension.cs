/*
 * Scripts CREATE EXTENSION from an extension object. In order, it writes the name, an optional
 * SCHEMA clause, an optional VERSION clause, the terminator and a comment-on-object clause. The
 * schema and version builders each return their bare clause node, with no children, when their
 * value is blank.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class CreateExtensionStatement : Statement<IExtension>
    {
        public CreateExtensionStatement(params ClauseBuilder<IExtension>[] clauseBuilders) : base(clauseBuilders)
        {
        }
        /// <summary>
        /// The params constructor lets callers supply a different builder list; this constructor
        /// fixes the default order.
        /// </summary>
        public CreateExtensionStatement() : this(

               new KeywordBuilder<IExtension>(KeyWords.CREATE),
               new KeywordBuilder<IExtension>(KeyWords.EXTENSION),
               new ExtensionNameBuilder(),
               new ExtensionSchemaBuilder(),
               new ExtensionVersionBuilder(),
               new StatementTerminatorBuilder<IExtension>(),
               new CommentOnObjectBuilder<IExtension>(c => KeyWords.EXTENSION)
        )
        {
        }
    }
    public class ExtensionNameBuilder : ClauseBuilder<IExtension>
    {
        public ExtensionNameBuilder(): base(NonTerminalType.EXTENSION_NAME)
        {}
        protected override Node BuildClause(IExtension extension)
        {
            // The name goes through NameUtils.GetName, whereas the schema below is written as a
            // plain terminal.
            return NodeFactory.CreateIdentifierNode(NameUtils.GetName(extension.Name));
        }
    }

    public class ExtensionSchemaBuilder : ClauseBuilder<IExtension>
    {
        public ExtensionSchemaBuilder() : base(NonTerminalType.EXTENSION_SCHEMA)
        {
        }
        protected override Node BuildClause(IExtension extension)
        {
            // A null, empty or whitespace-only schema name leaves the clause without children.
            if(string.IsNullOrWhiteSpace(extension.SchemaName))
            {
                return ClauseTypeNode;
            }
            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.SCHEMA),
                NodeFactory.CreateTerminal(extension.SchemaName)
            );
        }
    }
    public class ExtensionVersionBuilder : ClauseBuilder<IExtension>
    {
        public ExtensionVersionBuilder() : base(NonTerminalType.EXTENSION_VERSION)
        { }
        protected override Node BuildClause(IExtension extension)
        {
            // A blank version is skipped the same way. Otherwise the version follows VERSION as a
            // string constant, not as an identifier or a terminal.
            if (string.IsNullOrWhiteSpace(extension.Version))
            {
                return ClauseTypeNode;
            }
            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.VERSION),
                NodeFactory.CreateStringConstantNode(extension.Version)
            );
        }

    }

}
