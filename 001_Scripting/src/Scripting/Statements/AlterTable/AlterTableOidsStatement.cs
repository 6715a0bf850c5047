/*
 * Declares ALTER TABLE name SET WITH OIDS or SET WITHOUT OIDS.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table;

public class AlterTableOidsStatement : Statement<ITableOidsDifference>
{
    /// <summary>
    /// The WITH and WITHOUT builders have opposite predicates on WithOids, so only one of them
    /// applies. True gives SET WITH OIDS, and false gives SET WITHOUT OIDS.
    /// </summary>
    public AlterTableOidsStatement()
        : base(
            new KeywordBuilder<ITableOidsDifference>(KeyWords.ALTER),
            new KeywordBuilder<ITableOidsDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<ITableOidsDifference>(),
            new KeywordBuilder<ITableOidsDifference>(KeyWords.SET),
            new KeywordBuilder<ITableOidsDifference>(KeyWords.WITH, d => d.WithOids),
            new KeywordBuilder<ITableOidsDifference>(KeyWords.WITHOUT, d => !d.WithOids),
            new KeywordBuilder<ITableOidsDifference>(KeyWords.OIDS),
            new StatementTerminatorBuilder<ITableOidsDifference>())
    {
    }
}
