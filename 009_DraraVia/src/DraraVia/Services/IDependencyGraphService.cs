using System.Collections.Generic;

namespace DraraVia.Services;

/// <summary>
/// Nullable tuple: callers must check HasValue before reading DependsOn or Dependents.
/// </summary>
public interface IDependencyGraphService
{
    // Returns (nodes, edges) for the dependency subgraph around the difference, or null
    // when the comparison doesn't exist. Nodes/edges match the frontend GraphResponse shape.
    (IList<object> DependsOn, IList<object> Dependents)? GetRelatedObjects(int comparisonId, int differenceId);
}
