/*
 * Declares getting or building, through the factory, the x and y scripts for one difference, keyed
 * by comparison, difference and column-order setting.
 */
using System.Threading.Tasks;

namespace DraraVia.Controllers;

public interface ICreateScriptCacheService
{
    public Task<(string xScript, string yScript)> GetOrCreate(int comparisonId, int differenceId, bool ignoreColumnOrder, Func<(string xScript, string yScript)> factory);
}
