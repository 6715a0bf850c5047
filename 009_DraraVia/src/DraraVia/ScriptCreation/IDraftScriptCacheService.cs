/*
 * Declares getting or building, through the factory, a draft script per comparison and direction.
 */
using System.Threading.Tasks;
using DraraVia.Presentation;

namespace DraraVia.Controllers;

public interface IDraftScriptCacheService
{
    Task<DraftScript> GetOrCreate(int comparisonId, int direction, Func<DraftScript> factory);
}
