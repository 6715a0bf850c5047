/*
 * Scripts CREATE FOREIGN TABLE. It writes the keywords, the table name, a definition clause, a
 * SERVER clause naming the foreign server and the terminator. Privilege grants for the table
 * follow, built by PrivilegesBuilder with the TABLE keyword.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class CreateForeignTableStatement : Statement<IForeignTable>
    {
        /// <summary>
        /// Null options fall back to a new ScriptingOptions before they are handed to
        /// PrivilegesBuilder.
        /// </summary>
        public CreateForeignTableStatement(ScriptingOptions scriptingOptions) :
            base(new ClauseBuilder<IForeignTable>[]
            {
                   new KeywordBuilder<IForeignTable>(KeyWords.CREATE),
                   new KeywordBuilder<IForeignTable>(KeyWords.FOREIGN),
                   new KeywordBuilder<IForeignTable>(KeyWords.TABLE),
                   new NameableIdentifierBuilder<IForeignTable>(),
                   new ForeignTableDefinitionClause(),
                   new ForeignTableServerClause(),
                   new StatementTerminatorBuilder<IForeignTable>(),
                   new PrivilegesBuilder<IForeignTable>(KeyWords.TABLE, scriptingOptions??new ScriptingOptions())
            })
        { }
    }

    public class ForeignTableDefinitionClause : ClauseBuilder<IForeignTable>
    {
        public ForeignTableDefinitionClause() : base(NonTerminalType.FOREIGN_TABLE_DEFINITION) { }
        /// <summary>
        /// The definition clause returns its clause node as it stands, without adding children.
        /// </summary>
        protected override Node BuildClause(IForeignTable oper)
        {
            return ClauseTypeNode;
        }
    }

    public class ForeignTableServerClause : ClauseBuilder<IForeignTable>
    {
        public ForeignTableServerClause() : base(NonTerminalType.FOREIGN_TABLE_SERVER) { }
        protected override Node BuildClause(IForeignTable foreignTable)
        {
            // The server name is built by a nested NameableIdentifierBuilder over the table's
            // ForeignServer, and that node becomes the child after SERVER.
            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.SERVER),
                new NameableIdentifierBuilder<IForeignServerName>().Build(foreignTable.ForeignServer)
               );
        }
    }
}
