/*
 * Collects the script changes produced for one set of comparisons in one scripting direction.
 * Planners append changes through AddScriptStatement, which copies the given differences before
 * wrapping them in a ScriptChange. ComparisonsWithStatus lets them fetch comparisons of one diff
 * status through an index. That index is built on the first call and reused by every later call on
 * the same plan.
 */
using Comparison;
using DatabaseObjects;
using Scripting;
using System.Collections.Generic;

namespace ScriptPlanning
{
    public class ScriptPlan
    {
        /// <summary>
        /// This one list is shared by every plan and is returned whenever a status has no matches,
        /// so callers must not modify it.
        /// </summary>
        private static readonly List<Comparison.Comparison> s_EmptyComparisons = new List<Comparison.Comparison>();

        public List<ScriptChange> Changes { get; } = new List<ScriptChange>();
        public List<int> DependencyOrder { get; } = new List<int>();
        /// <summary>
        /// Stays null until ComparisonsWithStatus first runs, and is then kept for the plan's
        /// lifetime.
        /// </summary>
        private Dictionary<DiffStatus, List<Comparison.Comparison>> m_ByStatus;

        public ScriptPlan(IEnumerable<Comparison.Comparison> comparisons, ScriptingDirection scriptingDirection)
        {
            FullComparison = comparisons;
            Direction = scriptingDirection;
        }

        public IEnumerable<Comparison.Comparison> FullComparison { get; set; }
        public ScriptingDirection Direction { get; set; }

        public IReadOnlyList<Comparison.Comparison> ComparisonsWithStatus(DiffStatus status)
        {
            // The index is built once from whatever FullComparison holds at that moment, so a
            // later reassignment of FullComparison is not reflected. For statuses A, B and A on
            // c1, c2 and c3, it maps A to [c1, c3] and B to [c2], keeping input order.
            if (m_ByStatus == null)
            {
                m_ByStatus = new Dictionary<DiffStatus, List<Comparison.Comparison>>();

                foreach (Comparison.Comparison comparison in FullComparison)
                {
                    DiffStatus eachStatus = comparison.Status();
                    if (!m_ByStatus.TryGetValue(eachStatus, out List<Comparison.Comparison> list))
                    {
                        list = new List<Comparison.Comparison>();
                        m_ByStatus[eachStatus] = list;
                    }
                    list.Add(comparison);
                }
            }

            if (!m_ByStatus.TryGetValue(status, out List<Comparison.Comparison> result))
            {
                return s_EmptyComparisons;
            }
            return result;
        }

        public void AddScriptStatement(
            ScriptStatement statement,
            INameable affectedObject,
            Comparison.Comparison relatedComparison,
            IEnumerable<IDifference> relatedDifferences = null)
        {
            // Null differences become an empty list, and non-null ones are copied so the caller's
            // sequence is not kept.
            List<IDifference> diffSource = relatedDifferences?.ToList() ?? new List<IDifference>();
            Changes.Add(new ScriptChange(statement, relatedComparison, affectedObject, diffSource));
        }

        public void AddScriptStatement(
            ScriptStatement statement,
            List<INameable> affectedObjects,
            Comparison.Comparison relatedComparison,
            IEnumerable<IDifference> relatedDifferences = null)
        {
            List<IDifference> diffSource = relatedDifferences?.ToList() ?? new List<IDifference>();
            Changes.Add(new ScriptChange(statement, relatedComparison, affectedObjects, diffSource));
        }
    }
}
