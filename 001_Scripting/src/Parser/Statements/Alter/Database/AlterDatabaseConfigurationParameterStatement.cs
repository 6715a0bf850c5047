/*
 * Composes ALTER DATABASE <name>, then the configuration parameter clause, then a terminator. The
 * builders are passed in the order of the SQL they form, and each one reads the same
 * IDatabaseConfigurationParameterDifference model. When the parameter is unchanged, the parameter
 * builder yields a clause node with no children.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Alter.Database.Builders;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Database
{
    public class AlterDatabaseConfigurationParameterStatement() : Statement<IDatabaseConfigurationParameterDifference>
        (new KeywordBuilder<IDatabaseConfigurationParameterDifference>(KeyWords.ALTER),
         new KeywordBuilder<IDatabaseConfigurationParameterDifference>(KeyWords.DATABASE),
         new NameableIdentifierBuilder<IDatabaseConfigurationParameterDifference>(),
         new AlterDatabaseConfigurationParameterBuilder(),
         new StatementTerminatorBuilder<IDatabaseConfigurationParameterDifference>()
        )
    { }
}
