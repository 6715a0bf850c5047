/*
 * Composes ALTER DATABASE <db> SET TABLESPACE <name>. Unlike the sibling statements, it takes the
 * database identifier from the model's DatabaseToAlter property through a selector, not from a
 * nameable name.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Alter.Database.Builders;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Database
{
    public class AlterDatabaseTablespaceStatement() : Statement<IDatabaseTablespaceDifference>
        (new KeywordBuilder<IDatabaseTablespaceDifference>(KeyWords.ALTER),
         new KeywordBuilder<IDatabaseTablespaceDifference>(KeyWords.DATABASE),
         new IdentifierBuilder<IDatabaseTablespaceDifference>(d => d.DatabaseToAlter),
         new AlterDatabaseTablespaceBuilder(),
         new StatementTerminatorBuilder<IDatabaseTablespaceDifference>()
        )
    { }
}
