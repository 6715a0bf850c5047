/*
 * Declares the ALTER TABLE statement that adds unique constraints as an ordered array of clause
 * builders: ALTER, TABLE, the table name, the constraints from AddUniqueConstraintsBuilder, then
 * the terminator.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class AddUniqueConstraintsStatement : Statement<AddUniqueConstraintsDifference>
    {
        /// <summary>
        /// The builders are listed in the order their parts appear in the SQL statement.
        /// </summary>
        public AddUniqueConstraintsStatement() : base(new ClauseBuilder<AddUniqueConstraintsDifference>[]
        {
            new KeywordBuilder<AddUniqueConstraintsDifference>(KeyWords.ALTER),
            new KeywordBuilder<AddUniqueConstraintsDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<AddUniqueConstraintsDifference>(),
            new AddUniqueConstraintsBuilder(),
            new StatementTerminatorBuilder<AddUniqueConstraintsDifference>()
        })
        { }
    }
}
