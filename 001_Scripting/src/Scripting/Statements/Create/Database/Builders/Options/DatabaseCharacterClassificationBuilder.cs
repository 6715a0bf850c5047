/*
 * Emits the character classification option for a database, pairing the LC_CTYPE keyword with the
 * database's LcCType value as one expression node under the DATABASE_CTYPE clause type.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Database.Builders.Options
{
    public class DatabaseCharacterClassificationBuilder : ClauseBuilder<IDatabase>
    {
        public DatabaseCharacterClassificationBuilder() : base(NonTerminalType.DATABASE_CTYPE)
        {
        }

        protected override Node BuildClause(IDatabase database)
        {
            return NodeFactory.CreateExpression(KeyWords.LC_CTYPE, database.LcCType);
        }
    }
}
