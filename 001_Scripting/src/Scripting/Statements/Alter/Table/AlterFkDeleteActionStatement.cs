/*
 * Defines the ALTER TABLE statement that changes foreign key delete actions. It writes ALTER,
 * TABLE and the table's name, then the clause from AlterDeleteActionConstraintsBuilder, then the
 * terminator.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class AlterFkDeleteActionStatement : Statement<AlterDeleteActionDifference>
    {
        public AlterFkDeleteActionStatement() : base(new ClauseBuilder<AlterDeleteActionDifference>[]
        {
            new KeywordBuilder<AlterDeleteActionDifference>(KeyWords.ALTER),
            new KeywordBuilder<AlterDeleteActionDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<AlterDeleteActionDifference>(),
            new AlterDeleteActionConstraintsBuilder(),
            new StatementTerminatorBuilder<AlterDeleteActionDifference>()
        })
        { }
    }
}
