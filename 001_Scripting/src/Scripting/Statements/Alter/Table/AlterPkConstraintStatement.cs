/*
 * Defines the ALTER TABLE statement that swaps a primary key constraint. It writes ALTER, TABLE
 * and the table's name, then AlterPrimaryKeyConstraintBuilder's drop-then-add clause, then the
 * statement terminator.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class AlterPkConstraintStatement : Statement<AlterPrimaryKeyConstraintsDifference>
    {
        public AlterPkConstraintStatement() : base(new ClauseBuilder<AlterPrimaryKeyConstraintsDifference>[]
        {
            new KeywordBuilder<AlterPrimaryKeyConstraintsDifference>(KeyWords.ALTER),
            new KeywordBuilder<AlterPrimaryKeyConstraintsDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<AlterPrimaryKeyConstraintsDifference>(),
            new AlterPrimaryKeyConstraintBuilder(),
            new StatementTerminatorBuilder<AlterPrimaryKeyConstraintsDifference>()
        })
        { }
    }
}
