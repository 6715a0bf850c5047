/*
 * Emits the ALTER TABLE statement that switches row level security on or off for the named table.
 * Both an ENABLE and a DISABLE builder are listed, each guarded by an includeKeyword predicate on
 * RowLevelSecurityEnabled. Because the two predicates are complementary, exactly one of them
 * passes for any difference.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class AlterTableRowLevelSecurityEnabled : Statement<IRowLevelSecurityEnabledDifference>
    {
        /// <summary>
        /// If RowLevelSecurityEnabled is true, the output is ALTER TABLE t ENABLE ROW LEVEL
        /// SECURITY; if false, DISABLE takes the place of ENABLE.
        /// </summary>
        public AlterTableRowLevelSecurityEnabled() : base(new ClauseBuilder<IRowLevelSecurityEnabledDifference>[]
        {
            new KeywordBuilder<IRowLevelSecurityEnabledDifference>(KeyWords.ALTER),
            new KeywordBuilder<IRowLevelSecurityEnabledDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<IRowLevelSecurityEnabledDifference>(),
            new KeywordBuilder<IRowLevelSecurityEnabledDifference>(KeyWords.ENABLE, includeKeyword: rls => rls.RowLevelSecurityEnabled),
            new KeywordBuilder<IRowLevelSecurityEnabledDifference>(KeyWords.DISABLE, includeKeyword: rls => ! rls.RowLevelSecurityEnabled),
            new KeywordBuilder<IRowLevelSecurityEnabledDifference>(KeyWords.ROW),
            new KeywordBuilder<IRowLevelSecurityEnabledDifference>(KeyWords.LEVEL),
            new KeywordBuilder<IRowLevelSecurityEnabledDifference>(KeyWords.SECURITY),
            new StatementTerminatorBuilder<IRowLevelSecurityEnabledDifference>()    
        })
        { }
    }
}
