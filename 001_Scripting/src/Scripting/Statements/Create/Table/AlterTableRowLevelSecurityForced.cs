/*
 * Emits the ALTER TABLE statement that sets whether row level security is forced on the named
 * table. A NO keyword placed before FORCE is included only when RowLevelSecurityForced is false.
 * All the other keywords are always written.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class AlterTableRowLevelSecurityForced : Statement<IRowLevelSecurityForcedDifference>
    {
        /// <summary>
        /// When RowLevelSecurityForced is true, the output is ALTER TABLE t FORCE ROW LEVEL
        /// SECURITY; when it is false, it is ALTER TABLE t NO FORCE ROW LEVEL SECURITY.
        /// </summary>
        public AlterTableRowLevelSecurityForced() : base(new ClauseBuilder<IRowLevelSecurityForcedDifference>[]
        {
            new KeywordBuilder<IRowLevelSecurityForcedDifference>(KeyWords.ALTER),
            new KeywordBuilder<IRowLevelSecurityForcedDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<IRowLevelSecurityForcedDifference>(),
            new KeywordBuilder<IRowLevelSecurityForcedDifference>(KeyWords.NO, includeKeyword: rls => ! rls.RowLevelSecurityForced),
            new KeywordBuilder<IRowLevelSecurityForcedDifference>(KeyWords.FORCE),
            new KeywordBuilder<IRowLevelSecurityForcedDifference>(KeyWords.ROW),
            new KeywordBuilder<IRowLevelSecurityForcedDifference>(KeyWords.LEVEL),
            new KeywordBuilder<IRowLevelSecurityForcedDifference>(KeyWords.SECURITY),
            new StatementTerminatorBuilder<IRowLevelSecurityForcedDifference>()    
        })
        { }
    }
}
