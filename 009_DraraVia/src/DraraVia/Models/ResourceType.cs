/*
 * Names the kinds of resource the app handles, from snapshots to scripts folders.
 */
namespace DraraVia.Models;

public enum ResourceType
{
    Snapshot, 
    Comparison,
    DataComparison,
    Deployment,
    Script,
    ScriptsFolder
}
