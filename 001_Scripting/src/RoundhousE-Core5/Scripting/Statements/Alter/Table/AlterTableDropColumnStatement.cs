/*
 * Declares the ALTER TABLE statement that drops columns: keyword, table name, the DROP clauses
 * from DropColumnsBuilder and a terminator, supplied to the base Statement in that sequence.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table;

public class AlterTableDropColumnStatement : Statement<IDropColumnDifference>
{
    public AlterTableDropColumnStatement()
        : base
        (
            new KeywordBuilder<IDropColumnDifference>(KeyWords.ALTER),
            new KeywordBuilder<IDropColumnDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<IDropColumnDifference>(),
            new DropColumnsBuilder(),
            new StatementTerminatorBuilder<IDropColumnDifference>()
        )
    {
    }
}
