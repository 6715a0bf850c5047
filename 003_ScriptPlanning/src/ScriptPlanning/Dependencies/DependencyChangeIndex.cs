/*
 * Groups the positions of a change list by statement type once, so callers can visit only the
 * changes of the types they need instead of scanning the whole list. Positions are fixed at
 * construction, so inserting into the list later shifts changes in a way the index does not track.
 */
using System.Collections.Generic;

namespace ScriptPlanning {

    public sealed class DependencyChangeIndex {

        private static readonly IReadOnlyList<int> s_Empty = new int[0];

        private readonly Dictionary<StatementType, List<int>> m_ByType;

        public DependencyChangeIndex(List<ScriptChange> changes) {
            m_ByType = new Dictionary<StatementType, List<int>>();
            for (int i = 0; i < changes.Count; i++) {
                var t = changes[i].Statement.StatementType;
                if (!m_ByType.TryGetValue(t, out var l)) {
                    l = new List<int>();
                    m_ByType.Add(t, l);
                }
                // Positions are appended in increasing order, so each bucket stays sorted.
                l.Add(i);
            }
        }

        public IReadOnlyList<int> Of(StatementType type) {
            if (!m_ByType.TryGetValue(type, out var l)) {
                return s_Empty;
            }
            return l;
        }

        public IReadOnlyList<int> OfAny(params StatementType[] types) {
            if (types == null || types.Length == 0) {
                return s_Empty;
            }
            if (types.Length == 1) {
                return Of(types[0]);
            }

            var result = new List<int>();
            foreach (var t in types) {
                if (m_ByType.TryGetValue(t, out var l)) {
                    result.AddRange(l);
                }
            }
            // Sorting merges the buckets into one ascending list; for example, CreateTable [0, 3]
            // and AddColumn [1] give [0, 1, 3]. A type passed twice adds its positions twice.
            result.Sort();
            return result;
        }
    }
}
