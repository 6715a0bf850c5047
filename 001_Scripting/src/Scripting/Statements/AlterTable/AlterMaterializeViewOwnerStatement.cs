/*
 * Declares ALTER MATERIALIZED VIEW name OWNER TO owner.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table;

public class AlterMaterializedViewOwnerStatement : Statement<MViewOwnerDifference>
{
    /// <summary>
    /// The new owner is read from NewOwner by IdentifierBuilder, so it is written as an identifier
    /// rather than a string constant.
    /// </summary>
    public AlterMaterializedViewOwnerStatement()
        : base(
            new KeywordBuilder<MViewOwnerDifference>(KeyWords.ALTER),
            new KeywordBuilder<MViewOwnerDifference>(KeyWords.MATERIALIZED_VIEW),
            new NameableIdentifierBuilder<MViewOwnerDifference>(),
            new KeywordBuilder<MViewOwnerDifference>(KeyWords.OWNER),
            new KeywordBuilder<MViewOwnerDifference>(KeyWords.TO),
            new IdentifierBuilder<MViewOwnerDifference>(m => m.NewOwner),
            new StatementTerminatorBuilder<MViewOwnerDifference>())
    {
    }
}
