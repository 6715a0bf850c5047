using GalteVel.Output;

namespace GalteVel.Services;

/// <summary>
/// Compares two loaded schemas.
/// </summary>
public interface IComparisonService
{
    ComparisonResultSummary Compare(
        LoadedSchema source,
        LoadedSchema target,
        ComparisonOptions options,
        IProgress<string>? progress = null);
}
