/*
 * Emits the connection limit option for a database as one expression node: the two keywords
 * CONNECTION and LIMIT, followed by the database's ConnectionLimit value, under the
 * DATABASE_CONNECTION_LIMIT clause type.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Database.Builders.Options
{
    public class DatabaseConnectionLimitBuilder : ClauseBuilder<IDatabase>
    {
        public DatabaseConnectionLimitBuilder() : base(NonTerminalType.DATABASE_CONNECTION_LIMIT)
        {
        }

        protected override Node BuildClause(IDatabase database)
        {
            return NodeFactory.CreateExpression(new[] { KeyWords.CONNECTION, KeyWords.LIMIT }, database.ConnectionLimit);
        }
    }
}
