using System.Linq;
using System.IO;

namespace GalteVel.Output;

/// <summary>
/// Output formatter that emits output suitable for GitHub Actions workflows.
/// Produces a workflow-commands-style summary on the writer (for job logs) and,
/// when $GITHUB_STEP_SUMMARY is set, writes a Markdown report to that file.
/// </summary>
public class GithubActionsOutputFormatter : IOutputFormatter
{
    public void WriteResult(ComparisonResultSummary result, TextWriter writer)
    {
        // With no changes, only a single notice is written and the step summary file is never
        // touched.
        if (!result.Stats.HasChanges)
        {
            writer.WriteLine($"::notice title=Schema Comparison::✅ Schemas are identical ({result.Stats.Total} objects compared)");
            return;
        }

        writer.WriteLine("::group::Schema Comparison Summary");
        writer.WriteLine($"Source: {result.SourceName}");
        writer.WriteLine($"Target: {result.TargetName}");
        writer.WriteLine($"New: {result.Stats.Added}, Modified: {result.Stats.Modified}, Dropped: {result.Stats.Removed}");
        writer.WriteLine("::endgroup::");

        // Differences may also hold identical entries, so they are filtered here to keep
        // annotations to real changes.
        foreach (var diff in result.Differences.Where(d => d.DiffType != DiffType.Identical))
        {
            // An empty schema gives the bare object name rather than one with a leading dot.
            var name = string.IsNullOrEmpty(diff.Schema) ? diff.ObjectName : $"{diff.Schema}.{diff.ObjectName}";
            var (severity, message) = diff.DiffType switch
            {
                DiffType.Added => ("notice", $"✚ NEW {diff.ObjectType}: {name}"),
                DiffType.Modified => ("warning", $"✎ MODIFIED {diff.ObjectType}: {name}{GetModifiedDetails(diff)}"),
                DiffType.Removed => ("error", $"✖ DROPPED {diff.ObjectType}: {name}"),
                _ => ("notice", $"{diff.ObjectType}: {name}")
            };

            // Workflow command format: ::severity title=...::message
            writer.WriteLine($"::{severity} title=Schema Change::{message}");
        }

        // The summary file is written after all annotations, so a failure there cannot drop any of
        // them.
        WriteJobSummary(result, writer);
    }

    private static string GetModifiedDetails(ObjectDiff diff)
    {
        if (diff.PropertyDiffs == null || diff.PropertyDiffs.Count == 0) return "";
        // At most the first three property names are listed. For example, five changed properties
        // a to e give " (a, b, c)".
        var props = diff.PropertyDiffs.Select(p => p.PropertyName).Take(3);
        return $" ({string.Join(", ", props)})";
    }

    /// <summary>
    /// Writes a Markdown summary to $GITHUB_STEP_SUMMARY if the env var is set.
    /// </summary>
    private static void WriteJobSummary(ComparisonResultSummary result, TextWriter writer)
    {
        var summaryFile = Environment.GetEnvironmentVariable("GITHUB_STEP_SUMMARY");
        if (string.IsNullOrEmpty(summaryFile)) return;

        try
        {
            // Appending keeps whatever earlier steps already wrote to the same summary file.
            using var stream = File.AppendText(summaryFile);
            var mdFormatter = new MarkdownOutputFormatter();
            mdFormatter.WriteResult(result, stream);
        }
        catch
        {
            // Fall back silently — the workflow-command output above is still in the log.
        }
    }
}
