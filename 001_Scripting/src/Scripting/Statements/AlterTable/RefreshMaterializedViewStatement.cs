/*
 * Declares REFRESH MATERIALIZED VIEW name. WITH NO DATA is added only when NewWithDataValue is
 * false.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table;

public class RefreshMaterializedViewStatement : Statement<MviewWithDataDifference>
{
    /// <summary>
    /// The three keywords share one predicate, so they appear together or not at all. When
    /// NewWithDataValue is true, a plain refresh is written, which repopulates the view.
    /// </summary>
    public RefreshMaterializedViewStatement()
        : base(
            new KeywordBuilder<MviewWithDataDifference>(KeyWords.REFRESH),
            new KeywordBuilder<MviewWithDataDifference>(KeyWords.MATERIALIZED_VIEW),
            new NameableIdentifierBuilder<MviewWithDataDifference>(),
            new KeywordBuilder<MviewWithDataDifference>(KeyWords.WITH, m => !m.NewWithDataValue),
            new KeywordBuilder<MviewWithDataDifference>(KeyWords.NO, m => !m.NewWithDataValue),
            new KeywordBuilder<MviewWithDataDifference>(KeyWords.DATA, m => !m.NewWithDataValue),
            new StatementTerminatorBuilder<MviewWithDataDifference>())
    {
    }
}
