/*
 * Defines a CREATE DATABASE statement as an ordered list of clause builders. The default
 * constructor supplies the CREATE and DATABASE keywords, the database name, the option clauses and
 * a statement terminator. The params constructor lets a caller pass its own sequence instead.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Database.Builders.Options;

namespace Scripting.Statements.Create.Database
{
    public class CreateDatabaseStatement : Statement<IDatabase>
    {
        public CreateDatabaseStatement() : this(new KeywordBuilder<IDatabase>(KeyWords.CREATE),
            new KeywordBuilder<IDatabase>(
                KeyWords.DATABASE), new NameableIdentifierBuilder<IDatabase>(), new DatabaseOptionsBuilder(),
            new StatementTerminatorBuilder<IDatabase>())
        {
        }

        public CreateDatabaseStatement(params ClauseBuilder<IDatabase>[] clauseBuilders) : base(clauseBuilders)
        {
        }
    }
}
