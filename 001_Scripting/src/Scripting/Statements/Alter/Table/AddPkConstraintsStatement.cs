/*
 * Defines the ALTER TABLE statement that adds primary key constraints. It writes ALTER, TABLE and
 * the table's name, then the clause built by AddPrimaryKeyConstraintsBuilder, then the terminator;
 * AlterPrimaryKeyConstraintBuilder reuses that same builder.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class AddPkConstraintsStatement : Statement<AddPrimaryKeyConstraintsDifference>
    {
        public AddPkConstraintsStatement() : base(new ClauseBuilder<AddPrimaryKeyConstraintsDifference>[]
        {
            new KeywordBuilder<AddPrimaryKeyConstraintsDifference>(KeyWords.ALTER),
            new KeywordBuilder<AddPrimaryKeyConstraintsDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<AddPrimaryKeyConstraintsDifference>(),
            new AddPrimaryKeyConstraintsBuilder(),
            new StatementTerminatorBuilder<AddPrimaryKeyConstraintsDifference>()
        })
        { }
    }
}
