/*
 * Emits ALTER TABLE name SET TABLESPACE tablespace. The target identifier comes from the
 * difference's Tablespace property through the lambda passed to IdentifierBuilder. For example,
 * table t moving to tablespace s gives ALTER TABLE t SET TABLESPACE s followed by the terminator.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class AlterTableTablespaceStatement : Statement<ITableTablespaceDifference>
    {
        public AlterTableTablespaceStatement() : base(new ClauseBuilder<ITableTablespaceDifference>[]
        {
            new KeywordBuilder<ITableTablespaceDifference>(KeyWords.ALTER),
            new KeywordBuilder<ITableTablespaceDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<ITableTablespaceDifference>(),
            new KeywordBuilder<ITableTablespaceDifference>(KeyWords.SET),
            new KeywordBuilder<ITableTablespaceDifference>(KeyWords.TABLESPACE),
            new IdentifierBuilder<ITableTablespaceDifference>(t => t.Tablespace),
            new StatementTerminatorBuilder<ITableTablespaceDifference>()
        })
        { }
    }
}
