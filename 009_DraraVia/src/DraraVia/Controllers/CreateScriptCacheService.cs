/*
 * Caches the (Diff, TextDiff) pair from a caller-supplied factory, keyed by comparison id,
 * difference id and the column-order flag. One Lazy per key means concurrent callers share a
 * single Task.Run of the factory, and a continuation evicts entries whose task faults.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace DraraVia.Controllers
{
    /// <summary>
    /// In-memory cache of create-script renderings keyed by
    /// (comparison, difference, IgnoreColumnOrder).
    /// </summary>
    public class CreateScriptCacheService : ICreateScriptCacheService
    {
        /// <summary>
        /// Static, so every instance shares one cache; nothing here removes entries that completed
        /// successfully.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Lazy<Task<(string Diff, string TextDiff)>>> m_Cache = new();

        /// <summary>
        /// Example: (7, 3, true) gives "7|3|True", because a bool concatenates as True or False.
        /// </summary>
        private static string Key(int comparisonId, int differenceId, bool ignoreColumnOrder) =>
            comparisonId + "|" + differenceId + "|" + ignoreColumnOrder;

        public Task<(string Diff, string TextDiff)> GetOrCreate(
            int comparisonId,
            int differenceId,
            bool ignoreColumnOrder,
            Func<(string Diff, string TextDiff)> factory)
        {
            var key = Key(comparisonId, differenceId, ignoreColumnOrder);
            var lazy = m_Cache.GetOrAdd(key, _ => new Lazy<Task<(string, string)>>(() => Task.Run(factory)));
            var task = lazy.Value;
            // Drop faulted entries so the next caller can retry.
            task.ContinueWith(
                t =>
                {
                    if (t.IsFaulted)
                        m_Cache.TryRemove(key, out _);
                },
                TaskScheduler.Default);
            return task;
        }
    }
}
