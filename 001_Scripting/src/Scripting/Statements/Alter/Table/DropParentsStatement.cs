/*
 * Defines the ALTER TABLE statement that removes parent tables. It chains ALTER, TABLE, the table
 * name, the clause from DropParentsBuilder and the statement terminator.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class DropParentsStatement : Statement<DropParentsDifference>
    {
        public DropParentsStatement() : base(new ClauseBuilder<DropParentsDifference>[]
        {
            new KeywordBuilder<DropParentsDifference>(KeyWords.ALTER),
            new KeywordBuilder<DropParentsDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<DropParentsDifference>(),
            new DropParentsBuilder(),
            new StatementTerminatorBuilder<DropParentsDifference>()
        })
        { }
    }
}
