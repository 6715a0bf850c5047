/*
 * Builds an Excel workbook from comparison report records using EPPlus and saves it to the given
 * path. WriteExcel turns the records into a list once, then adds four sheets in a fixed order: a
 * summary with status counts and a doughnut chart, counts per object type, one row per record, and
 * property-level changes. Each sheet writer matches statuses by the exact strings "Identical",
 * "Different", "Only in X" and "Only in Y". StyleHeader and HexColor supply the shared header
 * styling and colour parsing.
 */
using static DraraVia.Controllers.CsvWritingService;
using Newtonsoft.Json;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;
using DraraVia.Dto;
using DraraVia.Models;
using System.Drawing;

namespace DraraVia.Controllers;

public class ExcelReportService
{
    /// <summary>
    /// The package is built entirely in memory and written only by SaveAs at the end, so nothing is
    /// saved if any sheet writer throws; the using declaration disposes the package either way.
    /// </summary>
    public void WriteExcel(string filename, IEnumerable<ReportRecord> records, ComparisonResult comparisonResult)
    {
        // Materialized once because every sheet writer enumerates the records several times
        // through Count, GroupBy and Where; a lazy source would otherwise be re-run on each pass.
        var recordList = records.ToList();

        using var package = new ExcelPackage();

        // Worksheet tab order follows the order of these Add calls, so Summary is the first tab.
        WriteSummarySheet(package, recordList, comparisonResult);
        WriteByTypeSheet(package, recordList);
        WriteDifferencesSheet(package, recordList);
        WritePropertyChangesSheet(package, recordList);

        package.SaveAs(new FileInfo(filename));
    }

    private static void WriteSummarySheet(ExcelPackage package, List<ReportRecord> records, ComparisonResult comparisonResult)
    {
        var ws = package.Workbook.Worksheets.Add("Summary");

        // Header
        ws.Cells[1, 1].Value = "PostgresCompare Report";
        ws.Cells[1, 1].Style.Font.Bold = true;
        ws.Cells[1, 1].Style.Font.Size = 14;
        // Merges A1:B1 so the title spans both label and value columns.
        ws.Cells[1, 1, 1, 2].Merge = true;

        // X is labelled as the source and Y as the target, matching the Source Value and Target
        // Value columns on the property changes sheet.
        ws.Cells[3, 1].Value = "Source database"; ws.Cells[3, 2].Value = comparisonResult.XDatabaseName;
        ws.Cells[4, 1].Value = "Target database"; ws.Cells[4, 2].Value = comparisonResult.YDatabaseName;
        ws.Cells[5, 1].Value = "Compared at"; ws.Cells[5, 2].Value = comparisonResult.CreatedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
        ws.Cells[6, 1].Value = "Generated at"; ws.Cells[6, 2].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        for (int i = 3; i <= 6; i++)
            ws.Cells[i, 1].Style.Font.Bold = true;

        ws.Column(1).Width = 20;
        ws.Column(2).Width = 40;

        // Status count table
        ws.Cells[8, 1].Value = "Status";
        ws.Cells[8, 2].Value = "Count";
        StyleHeader(ws.Cells[8, 1, 8, 2]);

        // Tuples are written to rows 9 to 13 in this order: Total at 9, then Identical, Different,
        // Only in X and Only in Y at 10 to 13. A record with any other status adds only to Total.
        var statuses = new[]
        {
            ("Total",       records.Count,                                              "#607D8B"),
            ("Identical",   records.Count(r => r.Status == "Identical"),                "#9E9E9E"),
            ("Different",   records.Count(r => r.Status == "Different"),                "#FF8F00"),
            ("Only in X",   records.Count(r => r.Status == "Only in X"),                "#1976D2"),
            ("Only in Y",   records.Count(r => r.Status == "Only in Y"),                "#C62828"),
        };

        int row = 9;
        foreach (var (label, count, hex) in statuses)
        {
            ws.Cells[row, 1].Value = label;
            ws.Cells[row, 2].Value = count;
            ws.Cells[row, 1].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
            ws.Cells[row, 1].Style.Fill.BackgroundColor.SetColor(HexColor(hex));
            ws.Cells[row, 1].Style.Font.Color.SetColor(Color.White);
            ws.Cells[row, 1].Style.Font.Bold = true;
            row++;
        }

        // Doughnut chart
        if (ws.Drawings.AddChart("statusChart", eChartType.Doughnut) is ExcelPieChart pie)
        {
            // The series uses rows 10 to 13 and skips Total on row 9, so the doughnut shows only
            // the four statuses. Reordering or extending the statuses array means these ranges
            // must change too.
            pie.Series.Add(ws.Cells[10, 2, 13, 2], ws.Cells[10, 1, 13, 1]);
            pie.Title.Text = "Status Distribution";
            pie.Legend.Position = OfficeOpenXml.Drawing.Chart.eLegendPosition.Right;
            // Row 1 and column 3 are zero-based, so the chart's top-left corner sits at D2, to the
            // right of the two summary columns.
            pie.SetPosition(1, 0, 3, 0);
            pie.SetSize(360, 280);
        }
    }

    private static void WriteByTypeSheet(ExcelPackage package, List<ReportRecord> records)
    {
        var ws = package.Workbook.Worksheets.Add("By Object Type");

        string[] headers = { "Object Type", "Identical", "Different", "Only in X", "Only in Y", "Total" };
        for (int i = 0; i < headers.Length; i++)
            ws.Cells[1, i + 1].Value = headers[i];

        StyleHeader(ws.Cells[1, 1, 1, headers.Length]);
        ws.Cells[1, 1, 1, headers.Length].AutoFilter = true;
        // Freezes everything above row 2, keeping the header row visible while scrolling.
        ws.View.FreezePanes(2, 1);

        // One row per distinct ObjectType, sorted by the key with the default string ordering.
        var grouped = records
            .GroupBy(r => r.ObjectType)
            .OrderBy(g => g.Key)
            .ToList();

        int row = 2;
        foreach (var group in grouped)
        {
            ws.Cells[row, 1].Value = group.Key;
            ws.Cells[row, 2].Value = group.Count(r => r.Status == "Identical");
            ws.Cells[row, 3].Value = group.Count(r => r.Status == "Different");
            ws.Cells[row, 4].Value = group.Count(r => r.Status == "Only in X");
            ws.Cells[row, 5].Value = group.Count(r => r.Status == "Only in Y");
            // Counts every record of the type, so a record with a status outside the four listed
            // adds to Total only, and Total can exceed the sum of columns 2 to 5.
            ws.Cells[row, 6].Value = group.Count();
            row++;
        }

        // AutoFitColumns runs over the used range only; the header row is always written, so that
        // range covers at least row 1.
        if (ws.Dimension is not null)
            ws.Cells[ws.Dimension.Address].AutoFitColumns();
    }

    private static void WriteDifferencesSheet(ExcelPackage package, List<ReportRecord> records)
    {
        var ws = package.Workbook.Worksheets.Add("Differences");

        string[] headers = { "Object Type", "Schema", "Name", "Status" };
        for (int i = 0; i < headers.Length; i++)
            ws.Cells[1, i + 1].Value = headers[i];

        StyleHeader(ws.Cells[1, 1, 1, headers.Length]);
        ws.Cells[1, 1, 1, headers.Length].AutoFilter = true;
        ws.View.FreezePanes(2, 1);

        int row = 2;
        foreach (var record in records)
        {
            ws.Cells[row, 1].Value = record.ObjectType;
            // Uses the X schema name and falls back to Y only when X is null.
            ws.Cells[row, 2].Value = record.XSchemaName ?? record.YSchemaName;
            ws.Cells[row, 3].Value = record.ObjectName;
            ws.Cells[row, 4].Value = record.Status;

            // Row colours reuse the palette that the property changes sheet uses for the same
            // statuses; unknown statuses get no fill.
            string? rowHex = record.Status switch
            {
                "Identical" => "#F5F5F5",
                "Different" => "#FFF8E1",
                "Only in X" => "#E3F2FD",
                "Only in Y" => "#FFEBEE",
                _ => null
            };

            if (rowHex is not null)
            {
                ws.Cells[row, 1, row, 4].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                ws.Cells[row, 1, row, 4].Style.Fill.BackgroundColor.SetColor(HexColor(rowHex));
            }

            row++;
        }

        if (ws.Dimension is not null)
            ws.Cells[ws.Dimension.Address].AutoFitColumns();
    }

    private static void WritePropertyChangesSheet(ExcelPackage package, List<ReportRecord> records)
    {
        var ws = package.Workbook.Worksheets.Add("Property Changes");

        string[] headers = { "Object Type", "Schema", "Object Name", "Sub-object Type", "Sub-object Name", "Property", "Source Value", "Target Value" };
        for (int i = 0; i < headers.Length; i++)
            ws.Cells[1, i + 1].Value = headers[i];

        StyleHeader(ws.Cells[1, 1, 1, headers.Length]);
        ws.Cells[1, 1, 1, headers.Length].AutoFilter = true;
        ws.View.FreezePanes(2, 1);

        int row = 2;
        // Only records marked Different that carry a serialized comparison produce rows here.
        // Identical and one-sided records appear only on the other sheets.
        foreach (var record in records.Where(r => r.Status == "Different" && r.SerializedComparison != null))
        {
            Comparison.Comparison comparison;
            try
            {
                comparison = JsonConvert
                    .DeserializeObject<ComparisonDto>(record.SerializedComparison!, ComparisonModel.SerializationSettings)!
                    .ToComparison();
            }
            catch
            {
                // Any exception while deserializing or converting the comparison skips the record
                // silently, so it produces no rows here but stays counted on the other sheets.
                continue;
            }

            var schema = record.XSchemaName ?? record.YSchemaName;

            // Properties that differ on the object itself get blank sub-object type and name
            // columns.
            foreach (var diff in comparison.Differences)
            {
                WritePropertyRow(ws, row++,
                    record.ObjectType, schema, record.ObjectName,
                    "", "",
                    diff.PropertyName, diff.XValue?.ToString(), diff.YValue?.ToString(),
                    "#FFF8E1");
            }

            foreach (var sub in comparison.SubComparisons)
            {
                var subType = sub.ComparisonObjectType.DisplayName;
                var subName = sub.Name;

                // A sub-comparison with property differences produces one row per difference. One
                // without differences produces a single "(status)" row that puts its status in the
                // Source Value column.
                if (sub.Differences.Any())
                {
                    foreach (var diff in sub.Differences)
                    {
                        WritePropertyRow(ws, row++,
                            record.ObjectType, schema, record.ObjectName,
                            subType, subName,
                            diff.PropertyName, diff.XValue?.ToString(), diff.YValue?.ToString(),
                            "#FFF8E1");
                    }
                }
                else
                {
                    var subStatus = sub.Status().DisplayName;
                    // For example, a sub-object whose status is "Only in Y" gets #FFEBEE; any
                    // status other than the two one-sided ones falls back to the Different colour
                    // #FFF8E1.
                    var hex = subStatus == "Only in X" ? "#E3F2FD" : subStatus == "Only in Y" ? "#FFEBEE" : "#FFF8E1";
                    WritePropertyRow(ws, row++,
                        record.ObjectType, schema, record.ObjectName,
                        subType, subName,
                        "(status)", subStatus, "",
                        hex);
                }
            }
        }

        // Fixed widths are used instead of auto-fit; the eight entries line up with the eight
        // headers.
        int[] widths = { 14, 16, 30, 20, 30, 30, 30, 30 };
        for (int i = 0; i < widths.Length; i++)
            ws.Column(i + 1).Width = widths[i];
    }

    /// <summary>
    /// Writes all eight property columns on one row and fills the whole A to H span with one
    /// background colour.
    /// </summary>
    private static void WritePropertyRow(ExcelWorksheet ws, int row, string objType, string schema,
        string objName, string subType, string subName, string property, string? sourceVal, string? targetVal, string bgHex)
    {
        ws.Cells[row, 1].Value = objType;
        ws.Cells[row, 2].Value = schema;
        ws.Cells[row, 3].Value = objName;
        ws.Cells[row, 4].Value = subType;
        ws.Cells[row, 5].Value = subName;
        ws.Cells[row, 6].Value = property;
        ws.Cells[row, 7].Value = sourceVal;
        ws.Cells[row, 8].Value = targetVal;
        ws.Cells[row, 1, row, 8].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
        ws.Cells[row, 1, row, 8].Style.Fill.BackgroundColor.SetColor(HexColor(bgHex));
    }

    /// <summary>
    /// Gives a header range a solid slate fill with bold white text, the same colour as the Total
    /// row on the summary sheet.
    /// </summary>
    private static void StyleHeader(ExcelRange range)
    {
        range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
        range.Style.Fill.BackgroundColor.SetColor(HexColor("#607D8B"));
        range.Style.Font.Color.SetColor(Color.White);
        range.Style.Font.Bold = true;
    }

    /// <summary>
    /// Parses the leading six hex digits after any leading '#' characters as red, green and blue,
    /// with full opacity. For example "#FF8F00" gives 255, 143, 0.
    /// </summary>
    private static Color HexColor(string hex)
    {
        hex = hex.TrimStart('#');
        return Color.FromArgb(
            Convert.ToInt32(hex.Substring(0, 2), 16),
            Convert.ToInt32(hex.Substring(2, 2), 16),
            Convert.ToInt32(hex.Substring(4, 2), 16));
    }
}
