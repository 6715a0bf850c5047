/*
 * Builds a Markdown document section by section in a StringBuilder from the report records and the
 * comparison result, then writes it to the file in one call. Free-text cells go through Cell, so
 * names and values cannot break the table layout. The Changes section deserializes each different
 * object's stored comparison through ComparisonDto. It then hands that comparison to the recursive
 * AppendDiffRows, which flattens nested sub-comparisons into rows of one four-column table.
 */
using System.Text;
using Comparison;
using Newtonsoft.Json;
using DraraVia.Dto;
using DraraVia.Models;
using static DraraVia.Controllers.CsvWritingService;

namespace DraraVia.Controllers;

// The comparison report as Markdown: the sections of the HTML report (the two sides, the counts by status and by
// object type, every object with its status) and, per different object, its changed properties.
public class MarkdownReportService
{
    public void WriteMarkdown(string filename, IEnumerable<ReportRecord> records, ComparisonResult comparisonResult)
    {
        // The records are materialized once, since they are counted, grouped and scanned
        // repeatedly.
        var list = records.ToList();
        var sb = new StringBuilder();

        sb.AppendLine("# PostgresCompare Report");
        sb.AppendLine();
        // The two trailing spaces are a Markdown hard line break, which keeps the header lines
        // apart without blank lines between them.
        sb.AppendLine($"**Source:** {Cell(comparisonResult.XDatabaseName)}  ");
        sb.AppendLine($"**Target:** {Cell(comparisonResult.YDatabaseName)}  ");
        sb.AppendLine($"**Compared:** {comparisonResult.CreatedAt.ToLocalTime():yyyy-MM-dd HH:mm:ss}  ");
        sb.AppendLine($"**Generated:** {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        sb.AppendLine();

        sb.AppendLine("## Summary");
        sb.AppendLine();
        sb.AppendLine("| Status | Count |");
        sb.AppendLine("|--------|-------|");
        sb.AppendLine($"| Total | {list.Count} |");
        // Only these four exact status strings get a row, so records with any other status add to
        // Total alone.
        foreach (var status in new[] { "Identical", "Different", "Only in X", "Only in Y" })
            sb.AppendLine($"| {status} | {list.Count(r => r.Status == status)} |");
        sb.AppendLine();

        sb.AppendLine("## By Object Type");
        sb.AppendLine();
        sb.AppendLine("| Object Type | Identical | Different | Only in X | Only in Y |");
        sb.AppendLine("|-------------|-----------|-----------|-----------|-----------|");
        // Object types are sorted by name with the default string comparer.
        foreach (var g in list.GroupBy(r => r.ObjectType).OrderBy(g => g.Key))
            sb.AppendLine($"| {Cell(g.Key)} | {g.Count(r => r.Status == "Identical")} | {g.Count(r => r.Status == "Different")} | {g.Count(r => r.Status == "Only in X")} | {g.Count(r => r.Status == "Only in Y")} |");
        sb.AppendLine();

        sb.AppendLine("## All Objects");
        sb.AppendLine();
        // An empty list prints a note instead of a table with a header and no rows.
        if (list.Count == 0)
            sb.AppendLine("_No objects._");
        else
        {
            sb.AppendLine("| Object Type | Schema | Name | Status |");
            sb.AppendLine("|-------------|--------|------|--------|");
            foreach (var r in list)
                sb.AppendLine($"| {Cell(r.ObjectType)} | {Cell(r.XSchemaName ?? r.YSchemaName)} | {Cell(r.ObjectName)} | {r.Status} |");
        }
        sb.AppendLine();

        // Objects whose comparison was not stored are left out of Changes even when their status
        // is Different.
        var different = list.Where(r => r.Status == "Different" && r.SerializedComparison != null).ToList();
        if (different.Count > 0)
        {
            sb.AppendLine("## Changes");
            sb.AppendLine();
            foreach (var r in different)
            {
                var comparison = JsonConvert.DeserializeObject<ComparisonDto>(r.SerializedComparison, ComparisonModel.SerializationSettings)!.ToComparison();
                var schema = r.XSchemaName ?? r.YSchemaName;
                // The schema prefix and its dot are left out when neither side has a schema, which
                // leaves just the object name.
                sb.AppendLine($"### {r.ObjectType} {(string.IsNullOrEmpty(schema) ? "" : schema + ".")}{r.ObjectName}");
                sb.AppendLine();
                sb.AppendLine("| Sub-object | Property | Source | Target |");
                sb.AppendLine("|------------|----------|--------|--------|");
                // Top-level differences get an empty Sub-object cell.
                AppendDiffRows(sb, comparison, "");
                sb.AppendLine();
            }
        }

        // The file is written in one call and replaces any existing file of that name.
        File.WriteAllText(filename, sb.ToString());
    }

    private static void AppendDiffRows(StringBuilder sb, Comparison.Comparison comparison, string subObject)
    {
        foreach (var diff in comparison.Differences)
            sb.AppendLine($"| {Cell(subObject)} | {Cell(diff.PropertyName)} | {Cell(diff.XValue?.ToString())} | {Cell(diff.YValue?.ToString())} |");
        // The sub-objects that differ; of one only on one side, its status alone.
        foreach (var sub in comparison.SubComparisons.Where(s => s.Status() != DiffStatus.Identical))
        {
            // Each level labels its rows only with its own type and name, so a sub-object of a
            // sub-object is not prefixed with its parent's label.
            var name = $"{sub.ComparisonObjectType.DisplayName}: {sub.Name}";
            // A sub-object found on only one side gets a single row, with (status) as its property
            // and its status name in the Source column.
            if (sub.Status() == DiffStatus.Different)
                AppendDiffRows(sb, sub, name);
            else
                sb.AppendLine($"| {Cell(name)} | (status) | {sub.Status().DisplayName} | |");
        }
    }

    // A table cell: pipes escaped, line breaks kept as <br>.
    private static string Cell(string s) => s == null ? "" : s
        .Replace("|", "\\|").Replace("\r\n", "<br>").Replace("\n", "<br>");
}
