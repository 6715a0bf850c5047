/*
 * Emits ALTER TABLE name OWNER TO owner. The final identifier is read from the difference's Owner
 * property through the lambda given to IdentifierBuilder. For example, table t with owner r yields
 * ALTER TABLE t OWNER TO r followed by the terminator.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class AlterTableOwnerStatement : Statement<ITableOwnerDifference>
    {
        public AlterTableOwnerStatement() : base(new ClauseBuilder<ITableOwnerDifference>[]
        {
            new KeywordBuilder<ITableOwnerDifference>(KeyWords.ALTER),
            new KeywordBuilder<ITableOwnerDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<ITableOwnerDifference>(),
            new KeywordBuilder<ITableOwnerDifference>(KeyWords.OWNER),
            new KeywordBuilder<ITableOwnerDifference>(KeyWords.TO),
            new IdentifierBuilder<ITableOwnerDifference>(t => t.Owner),
            new StatementTerminatorBuilder<ITableOwnerDifference>()
        })
        { }
    }
}
