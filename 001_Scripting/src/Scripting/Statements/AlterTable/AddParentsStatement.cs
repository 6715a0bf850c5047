/*
 * Declares the ALTER TABLE statement that adds inheritance parents. The INHERIT list built by
 * AddParentsBuilder sits between the table name and the terminator.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table;

public class AddParentsStatement : Statement<AddParentsDifference>
{
    public AddParentsStatement()
        : base(
            new KeywordBuilder<AddParentsDifference>(KeyWords.ALTER),
            new KeywordBuilder<AddParentsDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<AddParentsDifference>(),
            new AddParentsBuilder(),
            new StatementTerminatorBuilder<AddParentsDifference>())
    {
    }

}
