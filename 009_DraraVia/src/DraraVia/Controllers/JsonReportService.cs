/*
 * Builds one anonymous object from the report records and the comparison result, then writes it as
 * indented JSON with Newtonsoft.Json. Status counts are taken over all records and again per
 * object type. Only records with status Different and a stored serialized comparison are
 * deserialized, through ComparisonDto. Changes then lists their property changes, and the
 * recursive SubObjects walks their sub-objects that are not identical.
 */
using Comparison;
using Newtonsoft.Json;
using DraraVia.Dto;
using DraraVia.Models;
using static DraraVia.Controllers.CsvWritingService;

namespace DraraVia.Controllers;

// The comparison report as JSON: what the HTML and Excel reports show (the two sides, the counts by status and by
// object type, every object with its status, and the changed properties of the different ones), for tools to read.
public class JsonReportService
{
    public void WriteJson(string filename, IEnumerable<ReportRecord> records, ComparisonResult comparisonResult)
    {
        // The records are materialized once, because they are counted and grouped several times
        // below.
        var list = records.ToList();

        // Statuses are matched as exact strings, so a record with any other status counts only in
        // total.
        var report = new
        {
            source = comparisonResult.XDatabaseName,
            target = comparisonResult.YDatabaseName,
            comparedAt = comparisonResult.CreatedAt.ToLocalTime().ToString("o"),
            generatedAt = DateTime.Now.ToString("o"),
            summary = new
            {
                total = list.Count,
                identical = list.Count(r => r.Status == "Identical"),
                different = list.Count(r => r.Status == "Different"),
                onlyInX = list.Count(r => r.Status == "Only in X"),
                onlyInY = list.Count(r => r.Status == "Only in Y"),
            },
            byObjectType = list.GroupBy(r => r.ObjectType).OrderBy(g => g.Key).Select(g => new
            {
                objectType = g.Key,
                identical = g.Count(r => r.Status == "Identical"),
                different = g.Count(r => r.Status == "Different"),
                onlyInX = g.Count(r => r.Status == "Only in X"),
                onlyInY = g.Count(r => r.Status == "Only in Y"),
                total = g.Count(),
            }),
            objects = list.Select(r =>
            {
                // These Select lambdas run only while SerializeObject enumerates them, so a
                // deserialization error surfaces from the write call below.
                var comparison = r.Status == "Different" && r.SerializedComparison != null
                    ? JsonConvert.DeserializeObject<ComparisonDto>(r.SerializedComparison, ComparisonModel.SerializationSettings)!.ToComparison()
                    : null;
                // An object that is only in Y has no X schema, hence the fallback to the Y schema.
                return new
                {
                    objectType = r.ObjectType,
                    schema = r.XSchemaName ?? r.YSchemaName,
                    name = r.ObjectName,
                    status = r.Status,
                    changes = comparison == null ? null : Changes(comparison),
                    subObjects = comparison == null ? null : SubObjects(comparison),
                };
            }),
        };

        // The whole report is written at once and replaces any file that already has that name.
        File.WriteAllText(filename, JsonConvert.SerializeObject(report, Formatting.Indented));
    }

    /// <summary>
    /// Values are turned into text with ToString, and a missing value stays null in the JSON rather
    /// than becoming empty text.
    /// </summary>
    private static IEnumerable<object> Changes(Comparison.Comparison comparison) =>
        comparison.Differences.Select(d => new { property = d.PropertyName, source = d.XValue?.ToString(), target = d.YValue?.ToString() });

    // The sub-objects that differ; of one only on one side, its status alone.
    private static IEnumerable<object> SubObjects(Comparison.Comparison comparison) =>
        comparison.SubComparisons.Where(s => s.Status() != DiffStatus.Identical).Select(s => new
        {
            objectType = s.ComparisonObjectType.DisplayName,
            name = s.Name,
            status = s.Status().DisplayName,
            changes = s.Status() == DiffStatus.Different ? Changes(s) : null,
            subObjects = s.Status() == DiffStatus.Different ? SubObjects(s) : null,
        });
}
