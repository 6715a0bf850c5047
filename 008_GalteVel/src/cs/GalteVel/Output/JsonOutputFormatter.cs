/*
 * Serializes the comparison to indented JSON: source and target names, duration in milliseconds, a
 * summary of the stats counts and a list of non-identical differences. An anonymous object shapes
 * the output, and one Serialize call writes it as a single block followed by a newline.
 */
using System.Text.Json;
namespace GalteVel.Output;

public class JsonOutputFormatter : IOutputFormatter
{
    /// <summary>
    /// The camel-case policy matters for the nested PropertyDiffs and Children objects, whose
    /// property names come from their own types. The anonymous members are already lowercase.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    public void WriteResult(ComparisonResultSummary result, TextWriter writer)
    {
        // The status field uses the enum name, such as Added, rather than its number. Identical
        // diffs are left out of the list but still counted in the summary.
        var output = new
        {
            source = result.SourceName,
            target = result.TargetName,
            durationMs = result.Duration.TotalMilliseconds,
            summary = new
            {
                totalObjects = result.Stats.Total,
                identical = result.Stats.Identical,
                added = result.Stats.Added,
                modified = result.Stats.Modified,
                removed = result.Stats.Removed,
                hasChanges = result.Stats.HasChanges
            },
            differences = result.Differences
                .Where(d => d.DiffType != DiffType.Identical)
                .Select(d => new
                {
                    type = d.ObjectType,
                    schema = d.Schema,
                    name = d.ObjectName,
                    status = d.DiffType.ToString(),
                    properties = d.PropertyDiffs,
                    children = d.Children
                })
        };

        var json = JsonSerializer.Serialize(output, Options);
        writer.WriteLine(json);
    }
}
