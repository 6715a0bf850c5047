using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using DraraVia.Presentation;

namespace DraraVia.Controllers
{
    /// <summary>
    /// In-memory cache of base DraftScript computations keyed by
    /// (comparison, direction).
    /// </summary>
    public class DraftScriptCacheService : IDraftScriptCacheService
    {
        /// <summary>
        /// Static and process-wide, and successful results are never evicted.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Lazy<Task<DraftScript>>> m_Cache = new();

        /// <summary>
        /// For example, (12, 1) gives "12|1".
        /// </summary>
        private static string Key(int comparisonId, int direction) => comparisonId + "|" + direction;

        /// <summary>
        /// Returns the cached base DraftScript for the given comparison and
        /// direction, computing it via <paramref name="factory"/> on cache
        /// miss. Concurrent calls with the same key share one in-flight
        /// computation via Lazy&lt;Task&gt;.
        /// </summary>
        public Task<DraftScript> GetOrCreate(int comparisonId, int direction, Func<DraftScript> factory)
        {
            var lazy = m_Cache.GetOrAdd(
                Key(comparisonId, direction),
                _ => new Lazy<Task<DraftScript>>(() => Task.Run(factory)));
            var task = lazy.Value;
            // Drop faulted entries so the next caller can retry.
            task.ContinueWith(
                t =>
                {
                    // The key is rebuilt from the same arguments, so the entry removed is the one
                    // for this call.
                    if (t.IsFaulted)
                        m_Cache.TryRemove(Key(comparisonId, direction), out _);
                },
                TaskScheduler.Default);
            return task;
        }
    }
}
