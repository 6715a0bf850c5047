/*
 * Emits the collation option for a database, pairing the LC_COLLATE keyword with the database's
 * LcCollate value as one expression node under the DATABASE_COLLATION clause type.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Database.Builders.Options
{
    public class DatabaseCollationBuilder : ClauseBuilder<IDatabase>
    {
        public DatabaseCollationBuilder() : base(NonTerminalType.DATABASE_COLLATION)
        {
        }

        protected override Node BuildClause(IDatabase database)
        {
            return NodeFactory.CreateExpression(KeyWords.LC_COLLATE, database.LcCollate);
        }
    }
}
