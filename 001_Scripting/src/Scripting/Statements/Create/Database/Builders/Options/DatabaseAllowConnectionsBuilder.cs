/*
 * Emits the database option that pairs the ALLOW_CONNECTIONS keyword with the database's
 * AllowConnections value as one expression node under the DATABASE_ALLOW_CONNECTIONS clause type.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Database.Builders.Options
{
    public class DatabaseAllowConnectionsBuilder : ClauseBuilder<IDatabase>
    {
        public DatabaseAllowConnectionsBuilder() : base(NonTerminalType.DATABASE_ALLOW_CONNECTIONS)
        {
        }

        protected override Node BuildClause(IDatabase database)
        {
            // The value is passed as it stands, so NodeFactory decides how it is rendered.
            return NodeFactory.CreateExpression(KeyWords.ALLOW_CONNECTIONS, database.AllowConnections);
        }
    }
}
