/*
 * Defines the ALTER TABLE statement that renames primary key constraints. It writes ALTER, TABLE
 * and the table's name, then the clause from RenamePrimaryKeyConstraintsBuilder, then the
 * statement terminator.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class RenamePkConstraintStatement : Statement<RenamePrimaryKeyConstraintsDifference>
    {
        public RenamePkConstraintStatement() : base(new ClauseBuilder<RenamePrimaryKeyConstraintsDifference>[]
        {
            new KeywordBuilder<RenamePrimaryKeyConstraintsDifference>(KeyWords.ALTER),
            new KeywordBuilder<RenamePrimaryKeyConstraintsDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<RenamePrimaryKeyConstraintsDifference>(),
            new RenamePrimaryKeyConstraintsBuilder(),
            new StatementTerminatorBuilder<RenamePrimaryKeyConstraintsDifference>()
        })
        { }
    }
}
