/*
 * Composes ALTER DATABASE <name> RENAME TO <new name> from an IDatabaseNameDifference. The
 * builders are passed in SQL order, and the rename builder emits its clause for every model
 * without checking for a difference.
 */
using Scripting.ScriptableDifferences.Interfaces;
using Scripting.Statements.Alter.Database.Builders;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Database
{
    public class AlterDatabaseNameStatement() : Statement<IDatabaseNameDifference>
        (new KeywordBuilder<IDatabaseNameDifference>(KeyWords.ALTER),
         new KeywordBuilder<IDatabaseNameDifference>(KeyWords.DATABASE),
         new NameableIdentifierBuilder<IDatabaseNameDifference>(),
         new AlterDatabaseNameBuilder(),
         new StatementTerminatorBuilder<IDatabaseNameDifference>()
        )
    { }
}
