/*
 * Defines the ALTER TABLE statement that changes foreign key deferrability. It writes ALTER, TABLE
 * and the table's name, then the clause from AlterFkDeferrableConstraintsBuilder, then the
 * statement terminator.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class AlterFkDeferrabilityStatement : Statement<AlterFkDeferrabilityDifference>
    {
        public AlterFkDeferrabilityStatement() : base(new ClauseBuilder<AlterFkDeferrabilityDifference>[]
        {
            new KeywordBuilder<AlterFkDeferrabilityDifference>(KeyWords.ALTER),
            new KeywordBuilder<AlterFkDeferrabilityDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<AlterFkDeferrabilityDifference>(),
            new AlterFkDeferrableConstraintsBuilder(),
            new StatementTerminatorBuilder<AlterFkDeferrabilityDifference>()
        })
        { }
    }
}
