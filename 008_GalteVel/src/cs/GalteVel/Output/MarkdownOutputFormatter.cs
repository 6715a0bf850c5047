/*
 * Writes a Markdown report: a title with source, target and duration, then a summary table of
 * every count. After that comes either a notice that the schemas are identical or one table per
 * object type. Each of those tables lists the non-identical differences sorted by schema and then
 * name. GetDetails fills the Details column.
 */
namespace GalteVel.Output;

public class MarkdownOutputFormatter : IOutputFormatter
{
    public void WriteResult(ComparisonResultSummary result, TextWriter writer)
    {
        writer.WriteLine("# Schema Comparison Report");
        writer.WriteLine();
        // The two trailing spaces force a Markdown line break, so source, target and duration stay
        // on separate lines.
        writer.WriteLine($"**Source:** `{result.SourceName}`  ");
        writer.WriteLine($"**Target:** `{result.TargetName}`  ");
        writer.WriteLine($"**Duration:** {result.Duration.TotalSeconds:F2}s");
        writer.WriteLine();

        writer.WriteLine("## Summary");
        writer.WriteLine();
        writer.WriteLine("| Status | Count |");
        writer.WriteLine("|--------|-------|");
        // Unlike the console view, every row is written even when its count is zero.
        writer.WriteLine($"| ✚ New | {result.Stats.Added} |");
        writer.WriteLine($"| ✎ Modified | {result.Stats.Modified} |");
        writer.WriteLine($"| ✖ Dropped | {result.Stats.Removed} |");
        writer.WriteLine($"| ═ Identical | {result.Stats.Identical} |");
        writer.WriteLine($"| **Total** | **{result.Stats.Total}** |");
        writer.WriteLine();

        // Returning here leaves out the Differences heading, so no empty section appears.
        if (!result.Stats.HasChanges)
        {
            writer.WriteLine("> ✅ Schemas are identical");
            return;
        }

        // Group by type
        var grouped = result.Differences
            .Where(d => d.DiffType != DiffType.Identical)
            .GroupBy(d => d.ObjectType)
            .OrderBy(g => g.Key);

        writer.WriteLine("## Differences");
        writer.WriteLine();

        foreach (var group in grouped)
        {
            writer.WriteLine($"### {group.Key}s");
            writer.WriteLine();
            writer.WriteLine("| Object | Status | Details |");
            writer.WriteLine("|--------|--------|---------|");

            foreach (var diff in group.OrderBy(d => d.Schema).ThenBy(d => d.ObjectName))
            {
                var qualifiedName = string.IsNullOrEmpty(diff.Schema)
                    ? diff.ObjectName
                    : $"{diff.Schema}.{diff.ObjectName}";

                // The Identical fallback covers any other DiffType value, since identical diffs
                // were already filtered out.
                var (icon, status) = diff.DiffType switch
                {
                    DiffType.Added => ("✚", "New"),
                    DiffType.Modified => ("✎", "Modified"),
                    DiffType.Removed => ("✖", "Dropped"),
                    _ => ("═", "Identical")
                };

                var details = GetDetails(diff);

                writer.WriteLine($"| `{qualifiedName}` | {icon} {status} | {details} |");
            }

            writer.WriteLine();
        }
    }

    /// <summary>
    /// Gives the same three-name summary as the console view, but with the remainder in
    /// parentheses, e.g. "a, b, c (+2 more)". A dash marks a row with no property diffs.
    /// </summary>
    private static string GetDetails(ObjectDiff diff)
    {
        if (diff.PropertyDiffs == null || diff.PropertyDiffs.Count == 0)
            return "-";

        var props = diff.PropertyDiffs.Select(p => p.PropertyName).Take(3);
        var summary = string.Join(", ", props);
        
        if (diff.PropertyDiffs.Count > 3)
            summary += $" (+{diff.PropertyDiffs.Count - 3} more)";

        return summary;
    }
}
