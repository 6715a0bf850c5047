namespace GalteVel.Output;

/// <summary>
/// Writes a comparison result in one output format.
/// </summary>
public interface IOutputFormatter
{
    void WriteResult(ComparisonResultSummary result, TextWriter writer);
}
