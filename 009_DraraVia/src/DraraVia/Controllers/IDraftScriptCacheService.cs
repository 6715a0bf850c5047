using System;
using System.Threading.Tasks;
using DraraVia.Presentation;

namespace DraraVia.Controllers
{
    /// <summary>
    /// Caches the expensive base DraftScript computation. The cache key is
    /// (comparison, direction).
    /// </summary>
    public interface IDraftScriptCacheService
    {
        /// <summary>
        /// Concurrent callers with the same key may receive the same shared task.
        /// </summary>
        Task<DraftScript> GetOrCreate(int comparisonId, int direction, Func<DraftScript> factory);
    }
}
