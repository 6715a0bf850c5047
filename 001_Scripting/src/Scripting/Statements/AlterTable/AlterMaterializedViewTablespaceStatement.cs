/*
 * Declares ALTER MATERIALIZED VIEW name SET TABLESPACE target, which moves the view's storage.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table;

public class AlterMaterializedViewTablespaceStatement : Statement<MViewTablespaceDifference>
{
    /// <summary>
    /// The target tablespace is read from NewTablespace and written through IdentifierBuilder as a
    /// name, not a literal.
    /// </summary>
    public AlterMaterializedViewTablespaceStatement()
        : base(
            new KeywordBuilder<MViewTablespaceDifference>(KeyWords.ALTER),
            new KeywordBuilder<MViewTablespaceDifference>(KeyWords.MATERIALIZED_VIEW),
            new NameableIdentifierBuilder<MViewTablespaceDifference>(),
            new KeywordBuilder<MViewTablespaceDifference>(KeyWords.SET),
            new KeywordBuilder<MViewTablespaceDifference>(KeyWords.TABLESPACE),
            new IdentifierBuilder<MViewTablespaceDifference>(m => m.NewTablespace),
            new StatementTerminatorBuilder<MViewTablespaceDifference>())
    {
    }
}
