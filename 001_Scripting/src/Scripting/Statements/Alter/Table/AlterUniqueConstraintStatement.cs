/*
 * Defines the ALTER TABLE statement that replaces unique constraints. It writes ALTER, TABLE and
 * the table's name, then the drop-then-add clause from AlterUniqueConstraintsBuilder, then the
 * terminator.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class AlterUniqueConstraintStatement : Statement<AlterUniqueConstraintsDifference>
    {
        public AlterUniqueConstraintStatement() : base(new ClauseBuilder<AlterUniqueConstraintsDifference>[]
        {
            new KeywordBuilder<AlterUniqueConstraintsDifference>(KeyWords.ALTER),
            new KeywordBuilder<AlterUniqueConstraintsDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<AlterUniqueConstraintsDifference>(),
            new AlterUniqueConstraintsBuilder(),
            new StatementTerminatorBuilder<AlterUniqueConstraintsDifference>()
        })
        { }
    }
}
