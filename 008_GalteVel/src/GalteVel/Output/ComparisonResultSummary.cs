/*
 * Holds the outcome of comparing a named source against a named target: change counts, the
 * per-object differences and the elapsed time. DiffStats derives its totals from four counters.
 */
namespace GalteVel.Output;

/// <summary>
/// Structured comparison result that can be formatted for different output contexts.
/// </summary>
public class ComparisonResultSummary
{
    public required string SourceName { get; init; }
    public required string TargetName { get; init; }
    public required DiffStats Stats { get; init; }
    public required List<ObjectDiff> Differences { get; init; }
    public TimeSpan Duration { get; init; }
}

public class DiffStats
{
    public int Identical { get; set; }
    public int Added { get; set; }
    public int Modified { get; set; }
    public int Removed { get; set; }

    /// <summary>
    /// Total counts every compared object, while TotalChanges leaves out Identical. For example,
    /// Identical 5, Added 1, Modified 2 and Removed 0 give Total 8, TotalChanges 3 and HasChanges
    /// true.
    /// </summary>
    public int Total => Identical + Added + Modified + Removed;
    public int TotalChanges => Added + Modified + Removed;
    public bool HasChanges => TotalChanges > 0;
}
