/*
 * Defines the ALTER TABLE statement that drops unique constraints. It writes ALTER, TABLE and the
 * table's name, then the list from DropUniqueConstraintsBuilder, then the terminator.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class DropUniqueConstraintStatement : Statement<DropUniqueConstraintsDifference>
    {
        public DropUniqueConstraintStatement() : base(new ClauseBuilder<DropUniqueConstraintsDifference>[]
        {
            new KeywordBuilder<DropUniqueConstraintsDifference>(KeyWords.ALTER),
            new KeywordBuilder<DropUniqueConstraintsDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<DropUniqueConstraintsDifference>(),
            new DropUniqueConstraintsBuilder(),
            new StatementTerminatorBuilder<DropUniqueConstraintsDifference>()
        })
        { }
    }
}
