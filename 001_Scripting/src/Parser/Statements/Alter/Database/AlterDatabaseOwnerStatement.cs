/*
 * Composes ALTER DATABASE <name> OWNER TO <owner> from an IDatabaseOwnerDifference. When the owner
 * is unchanged, the owner builder yields an empty node in place of the clause.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Alter.Database.Builders;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Database
{
    public class AlterDatabaseOwnerStatement() : Statement<IDatabaseOwnerDifference>
        (new KeywordBuilder<IDatabaseOwnerDifference>(KeyWords.ALTER),
         new KeywordBuilder<IDatabaseOwnerDifference>(KeyWords.DATABASE),
         new NameableIdentifierBuilder<IDatabaseOwnerDifference>(),
         new AlterDatabaseOwnerBuilder(),
         new StatementTerminatorBuilder<IDatabaseOwnerDifference>()
        )
    { }
}
