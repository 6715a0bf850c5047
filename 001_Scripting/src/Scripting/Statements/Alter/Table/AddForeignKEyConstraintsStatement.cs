/*
 * Defines the ALTER TABLE statement that adds foreign key constraints to the named table. It
 * chains ALTER, TABLE, the table's name, the clause from AddFkConstraintsBuilder, and the
 * statement terminator, in that output order.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class AddForeignKEyConstraintsStatement : Statement<AddFkConstraintsDifference>
    {
        public AddForeignKEyConstraintsStatement() : base(new ClauseBuilder<AddFkConstraintsDifference>[]
        {
            new KeywordBuilder<AddFkConstraintsDifference>(KeyWords.ALTER),
            new KeywordBuilder<AddFkConstraintsDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<AddFkConstraintsDifference>(),
            new AddFkConstraintsBuilder(),
            new StatementTerminatorBuilder<AddFkConstraintsDifference>()
        })
        { }
    }
}
