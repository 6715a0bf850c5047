namespace ScriptPlanning;

/// <summary>
/// Calculates edges between script statements
/// </summary>
public interface IEdgeCalculator
{
    /// <summary>
    /// Finds start nodes for one change among allChanges, using typeIndex.
    /// </summary>
    List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex);
}
