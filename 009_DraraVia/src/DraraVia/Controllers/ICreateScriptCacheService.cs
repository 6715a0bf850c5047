using System;
using System.Threading.Tasks;

namespace DraraVia.Controllers
{
    /// <summary>
    /// Keyed by comparison, difference and ignoreColumnOrder, so flipping the flag yields a
    /// separate cached rendering.
    /// </summary>
    public interface ICreateScriptCacheService
    {
        /// <summary>
        /// Returns the cached create-script rendering, computing it via
        /// the factory on cache miss.
        /// </summary>
        Task<(string Diff, string TextDiff)> GetOrCreate(
            int comparisonId,
            int differenceId,
            bool ignoreColumnOrder,
            Func<(string Diff, string TextDiff)> factory);
    }
}
