/*
 * Defines the ALTER TABLE statement that drops check constraints. It writes ALTER, TABLE and the
 * table's name, then the list from DropCheckConstraintsBuilder, then the terminator.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class DropCheckConstraintStatement : Statement<DropCheckConstraintsDifference>
    {
        public DropCheckConstraintStatement() : base(new ClauseBuilder<DropCheckConstraintsDifference>[]
        {
            new KeywordBuilder<DropCheckConstraintsDifference>(KeyWords.ALTER),
            new KeywordBuilder<DropCheckConstraintsDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<DropCheckConstraintsDifference>(),
            new DropCheckConstraintsBuilder(),
            new StatementTerminatorBuilder<DropCheckConstraintsDifference>()
        })
        { }
    }
}
