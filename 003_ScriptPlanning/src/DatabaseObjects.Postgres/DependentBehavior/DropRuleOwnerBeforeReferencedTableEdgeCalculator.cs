/*
 * Uses a list of rule-to-table dependencies, given once at construction, to relate table drops.
 * For a DropTable change, it finds each dependency whose referenced schema and name equal the
 * dropped table's. It then returns the positions of DropTable changes whose table is that
 * dependency's owner. The table object is read from YObject first, falling back to XObject.
 */
namespace ScriptPlanning
{
    public class DropRuleOwnerBeforeReferencedTableEdgeCalculator : IEdgeCalculator
    {
        /// <summary>
        /// Never null after construction, so GetStartNodes can read Count without a check.
        /// </summary>
        private readonly System.Collections.Generic.IList<Catalogs.RuleTableDependency> m_RuleDependencies;

        public DropRuleOwnerBeforeReferencedTableEdgeCalculator(System.Collections.Generic.IList<Catalogs.RuleTableDependency> ruleDependencies)
        {
            m_RuleDependencies = ruleDependencies ?? new System.Collections.Generic.List<Catalogs.RuleTableDependency>();
        }

        public System.Collections.Generic.List<int> GetStartNodes(ScriptChange scriptChange, System.Collections.Generic.List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
        {
            System.Collections.Generic.List<int> _StartNodeSignatures = new System.Collections.Generic.List<int>();
            // With no dependencies, no table drop can match, so the scan is skipped.
            if (m_RuleDependencies.Count == 0)
            {
                return _StartNodeSignatures;
            }

            if (scriptChange.Statement.StatementType != StatementType.DropTable)
            {
                return _StartNodeSignatures;
            }

            DatabaseObjects.ITable table = (scriptChange.Comparison.YObject ?? scriptChange.Comparison.XObject) as DatabaseObjects.ITable;
            if (table == null)
            {
                return _StartNodeSignatures;
            }

            // Each matching dependency rescans every DropTable change. If two dependencies name
            // the same owner, that index is added twice.
            foreach (Catalogs.RuleTableDependency d in m_RuleDependencies)
            {
                if (d.RefSchema != table.SchemaName) continue;
                if (d.RefName != table.Name) continue;

                foreach (int i in typeIndex.Of(StatementType.DropTable))
                {
                    if (allChanges[i].Statement.StatementType != StatementType.DropTable)
                        continue;
                    DatabaseObjects.ITable t2 = (allChanges[i].Comparison.YObject ?? allChanges[i].Comparison.XObject) as DatabaseObjects.ITable;
                    if (t2 == null)
                        continue;
                    // Schema and name must both equal the dependency's owner to be a match.
                    // Comparison is by exact string equality.
                    if (t2.SchemaName != d.OwnerSchema || t2.Name != d.OwnerName)
                        continue;
                    _StartNodeSignatures.Add(i);
                }
            }

            return _StartNodeSignatures;
        }
    }
}
