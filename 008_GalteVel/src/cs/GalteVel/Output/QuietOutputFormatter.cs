/*
 * Prints one line of counts only when the stats report changes, e.g. "2 new, 0 modified, 1
 * dropped", and otherwise nothing.
 */
namespace GalteVel.Output;

public class QuietOutputFormatter : IOutputFormatter
{
    public void WriteResult(ComparisonResultSummary result, TextWriter writer)
    {
        if (result.Stats.HasChanges)
        {
            writer.WriteLine($"{result.Stats.Added} new, {result.Stats.Modified} modified, {result.Stats.Removed} dropped");
        }
    }
}
