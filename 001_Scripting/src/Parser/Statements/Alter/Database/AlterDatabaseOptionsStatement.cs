/*
 * Composes ALTER DATABASE <name> WITH followed by up to three option clauses: allow connections,
 * connection limit and is template. Each option builder returns null when its option is unchanged.
 * The WITH keyword builder itself has no condition and is always passed.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Alter.Database.Builders;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Database
{
    public class AlterDatabaseOptionsStatement() : Statement<IDatabaseOptionsDifference>
        (new KeywordBuilder<IDatabaseOptionsDifference>(KeyWords.ALTER),
         new KeywordBuilder<IDatabaseOptionsDifference>(KeyWords.DATABASE),
         new NameableIdentifierBuilder<IDatabaseOptionsDifference>(),
         new KeywordBuilder<IDatabaseOptionsDifference>(KeyWords.WITH),
         new AlterDatabaseAllowConnectionsBuilder(),
         new AlterDatabaseConnectionsLimitBuilder(),
         new AlterDatabaseIsTemplateBuilder(),
         new StatementTerminatorBuilder<IDatabaseOptionsDifference>()
        )
    { }
}
