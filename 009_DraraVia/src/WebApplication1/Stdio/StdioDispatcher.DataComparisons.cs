/*
 * Request handlers for data projects and data comparisons, each resolving PgCompareContext from
 * the request scope and returning an anonymous object that the dispatcher serializes, or null.
 * Project handlers store table configs and read CSV column metadata. Comparison handlers list the
 * difference rows stored for a comparison result. The five paging handlers share one sequence:
 * load a single DataComparisonModel by differenceId, deserialize its stored comparison JSON with
 * DataComparisonModel.SerializationSettings for statistics and column metadata, derive a page
 * count from the matching counter, and pass a status label to GetDataRowDiffs.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DraraVia.Models;

namespace WebApplication1.Stdio
{
    public partial class StdioDispatcher
    {
        /// <summary>
        /// Overwrites the project's SerializedTableConfigs with the request body, re-serialized as
        /// a dictionary keyed by string. It returns null both when no project matches the path id
        /// and after a successful save.
        /// </summary>
        private async Task<object?> DataProjectTableConfigs(DispatchContext ctx)
        {
            var context = ctx.Scope.GetRequiredService<PgCompareContext>();
            var project = context.DataProjects.FirstOrDefault(p => p.DataProjectId == ctx.PathInt("id"));
            if (project == null) return null;
            project.SerializedTableConfigs = JsonConvert.SerializeObject(ctx.Body<Dictionary<string, DraraVia.Controllers.DataObjectTableConfig>>());
            // Update marks the whole entity as modified, so SaveChanges writes every column of the
            // row, not only the config text.
            context.DataProjects.Update(project);
            context.SaveChanges();
            return null;
        }

        /// <summary>
        /// Lists a CSV file's columns as name and data type pairs. A null Delimiter falls back to a
        /// comma, and a null body returns null.
        /// </summary>
        private async Task<object?> DataProjectCsvColumns(DispatchContext ctx)
        {
            var r = ctx.Body<DraraVia.Controllers.CsvColumnsRequest>();
            if (r == null) return null;
            using var reader = new DataCompare.Sources.CsvDataSource(r.FilePath, r.Delimiter ?? ",", r.HasHeader);
            // ToList materializes the columns before the using scope disposes the reader, so the
            // source is never enumerated after disposal.
            return reader.GetColumns().Select(c => new { columnName = c.Name, dataType = c.DataType }).ToList();
        }

        private async Task<object?> DataComparisonGet(DispatchContext ctx)
        {
            var context = ctx.Scope.GetRequiredService<PgCompareContext>();
            // AsNoTracking suits this read-only lookup; a missing id returns null rather than
            // throwing.
            var comparison = context.DataComparisons.AsNoTracking().FirstOrDefault(x => x.Id == ctx.PathInt("id"));
            if (comparison == null) return null;
            return DataComparisonResultPayload(comparison);
        }

        private async Task<object?> DataComparisonDifferences(DispatchContext ctx)
        {
            var context = ctx.Scope.GetRequiredService<PgCompareContext>();
            int id = ctx.PathInt("id");
            // The projection lists only summary columns, so the query does not load the serialized
            // comparison text. A result with no rows yields an empty list.
            var differenceRows = context.DataComparisonModels.Where(m => m.DataComparisonResultId == id)
                    .Select(m => new
                    {
                        m.Id,
                        m.DifferenceObjectType,
                        m.Name,
                        m.XSchema,
                        m.YSchema,
                        m.Status,
                        m.X,
                        m.Y
                    })
                    .ToList();
            return new { comparisonId = id, differences = differenceRows };
        }

        private async Task<object?> DataComparisonObjectDifferences(DispatchContext ctx)
        {
            var context = ctx.Scope.GetRequiredService<PgCompareContext>();
            int id = ctx.PathInt("id");
            int sinceId = ctx.PathInt("sinceId");
            // Only rows with Id above sinceId are returned, which lets a caller fetch just rows
            // added since its last request. ToList runs the query first, so the JSON
            // deserialization below runs in memory and is not translated to SQL.
            var differenceRows = context.DataComparisonModels.Where(m => m.DataComparisonResultId == id && m.Id > sinceId)
                    .ToList().Select(m =>
                    {
                        var idVal = m.Id;
                        var objType = m.DifferenceObjectType;
                        DataCompare.DataDiffStatistics diff;
                        // Rows whose stats columns were not filled take their statistics from the
                        // full serialized comparison. Other rows build statistics from the four
                        // stored counters, which avoids that deserialization.
                        if (m.StatsPopulated == false)
                        {
                            var diffFromModel = JsonConvert.DeserializeObject<DataCompare.DataComparison>(m.SerliazedDataComparison, DataComparisonModel.SerializationSettings);
                            diff = diffFromModel.Statistics;
                        }
                        else
                        {
                            diff = new DataCompare.DataDiffStatistics
                            {
                                Identical = m.Identical,
                                Different = m.Different,
                                OnlyInX = m.OnlyInX,
                                OnlyInY = m.OnlyInY
                            };
                        }
                        var name = m.Name;
                        var xSchema = m.XSchema;
                        var ySchema = m.YSchema;
                        var status = m.Status;
                        var x = m.X;
                        var y = m.Y;
                        return new
                        {
                            id = idVal,
                            differenceObjectType = objType,
                            statistics = diff,
                            name,
                            xSchema,
                            ySchema,
                            status,
                            x,
                            y
                        };
                    }).ToList();
            return new { comparisonId = id, differences = differenceRows };
        }

        private async Task<object?> DataDifferenceAll(DispatchContext ctx)
        {
            var context = ctx.Scope.GetRequiredService<PgCompareContext>();
            int differenceId = ctx.PathInt("differenceId");
            // pageNum defaults to 0 and pageSize to 20 when the query string omits them.
            var pageNum = ctx.Query["pageNum"]?.Value<int>() ?? 0;
            var pageSize = ctx.Query["pageSize"]?.Value<int>() ?? 20;
            // First throws when no model has this id, unlike the lookups above that return null.
            var difference = context.DataComparisonModels.First(d => d.Id == differenceId);
            var comparison = JsonConvert.DeserializeObject<DataCompare.DataComparison>(difference.SerliazedDataComparison, DataComparisonModel.SerializationSettings);
            // The total counts every row in the comparison, adding up identical, different, X-only
            // and Y-only rows.
            int totalRowCount = comparison.Statistics.Different + comparison.Statistics.Identical + comparison.Statistics.OnlyInX + comparison.Statistics.OnlyInY;
            // Ceiling division: 45 rows with pageSize 20 gives (45 + 19) / 20 = 3 pages, and 0
            // rows gives 0 pages. The long cast keeps the addition from overflowing int.
            long totalPageCount = ((long)totalRowCount + pageSize - 1) / pageSize;
            // A null status filter is passed, unlike the other paging handlers, which each pass a
            // status label.
            var allRows = GetDataRowDiffs(context, differenceId, null, pageNum, pageSize);
            // totalSize and pageCount both carry the page count, and differenceData and rows both
            // carry the same page of rows.
            return new { columns = comparison.PairedColumns, xSelectStatement = comparison.XSelectStatement, ySelectStatement = comparison.YSelectStatement, differenceData = allRows, totalSize = totalPageCount, pageCount = totalPageCount, rows = allRows };
        }

        private async Task<object?> DataDifferenceDeleted(DispatchContext ctx)
        {
            var context = ctx.Scope.GetRequiredService<PgCompareContext>();
            int differenceId = ctx.PathInt("differenceId");
            var pageNum = ctx.Query["pageNum"]?.Value<int>() ?? 0;
            var pageSize = ctx.Query["pageSize"]?.Value<int>() ?? 20;
            var difference = context.DataComparisonModels.First(d => d.Id == differenceId);
            var comparison = JsonConvert.DeserializeObject<DataCompare.DataComparison>(difference.SerliazedDataComparison, DataComparisonModel.SerializationSettings);
            // Pages over the OnlyInY counter and filters rows by the "Only in Y" status. For
            // example, 7 rows with pageSize 5 gives 2 pages.
            long totalPageCount = ((long)comparison.Statistics.OnlyInY + pageSize - 1) / pageSize;
            var rows = GetDataRowDiffs(context, differenceId, "Only in Y", pageNum, pageSize);
            return new { columns = comparison.PairedColumns, xSelectStatement = comparison.XSelectStatement, ySelectStatement = comparison.YSelectStatement, differenceData = rows, totalSize = totalPageCount, pageCount = totalPageCount, rows = rows };
        }

        private async Task<object?> DataDifferenceIdentical(DispatchContext ctx)
        {
            var context = ctx.Scope.GetRequiredService<PgCompareContext>();
            int differenceId = ctx.PathInt("differenceId");
            var pageNum = ctx.Query["pageNum"]?.Value<int>() ?? 0;
            var pageSize = ctx.Query["pageSize"]?.Value<int>() ?? 20;
            var difference = context.DataComparisonModels.First(d => d.Id == differenceId);
            var comparison = JsonConvert.DeserializeObject<DataCompare.DataComparison>(difference.SerliazedDataComparison, DataComparisonModel.SerializationSettings);
            // Pages over the Identical counter with the matching "Identical" filter, so the page
            // count and rows come from the same category.
            long totalPageCount = ((long)comparison.Statistics.Identical + pageSize - 1) / pageSize;
            var rows = GetDataRowDiffs(context, differenceId, "Identical", pageNum, pageSize);
            return new { columns = comparison.PairedColumns, xSelectStatement = comparison.XSelectStatement, ySelectStatement = comparison.YSelectStatement, differenceData = rows, totalSize = totalPageCount, pageCount = totalPageCount, rows = rows };
        }

        private async Task<object?> DataDifferenceDifferent(DispatchContext ctx)
        {
            var context = ctx.Scope.GetRequiredService<PgCompareContext>();
            int differenceId = ctx.PathInt("differenceId");
            var pageNum = ctx.Query["pageNum"]?.Value<int>() ?? 0;
            var pageSize = ctx.Query["pageSize"]?.Value<int>() ?? 20;
            var difference = context.DataComparisonModels.First(d => d.Id == differenceId);
            var comparison = JsonConvert.DeserializeObject<DataCompare.DataComparison>(difference.SerliazedDataComparison, DataComparisonModel.SerializationSettings);
            // Pages over the Different counter with the "Different" filter.
            long totalPageCount = ((long)comparison.Statistics.Different + pageSize - 1) / pageSize;
            var rows = GetDataRowDiffs(context, differenceId, "Different", pageNum, pageSize);
            return new { columns = comparison.PairedColumns, xSelectStatement = comparison.XSelectStatement, ySelectStatement = comparison.YSelectStatement, differenceData = rows, totalSize = totalPageCount, pageCount = totalPageCount, rows = rows };
        }

        private async Task<object?> DataDifferenceNew(DispatchContext ctx)
        {
            var context = ctx.Scope.GetRequiredService<PgCompareContext>();
            int differenceId = ctx.PathInt("differenceId");
            var pageNum = ctx.Query["pageNum"]?.Value<int>() ?? 0;
            var pageSize = ctx.Query["pageSize"]?.Value<int>() ?? 20;
            var difference = context.DataComparisonModels.First(d => d.Id == differenceId);
            var comparison = JsonConvert.DeserializeObject<DataCompare.DataComparison>(difference.SerliazedDataComparison, DataComparisonModel.SerializationSettings);
            // Pages over the OnlyInX counter with the "Only in X" filter.
            long totalPageCount = ((long)comparison.Statistics.OnlyInX + pageSize - 1) / pageSize;
            var rows = GetDataRowDiffs(context, differenceId, "Only in X", pageNum, pageSize);
            return new { columns = comparison.PairedColumns, xSelectStatement = comparison.XSelectStatement, ySelectStatement = comparison.YSelectStatement, differenceData = rows, totalSize = totalPageCount, pageCount = totalPageCount, rows = rows };
        }
    }
}
