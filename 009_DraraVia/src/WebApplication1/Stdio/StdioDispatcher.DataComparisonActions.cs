/*
 * Handles data-comparison requests for a stdio dispatcher: each handler takes a DispatchContext,
 * resolves services from its scope, reads the path id or a JSON body, and returns an already
 * completed Task<object>. Statistics and export read stored per-table comparison models and their
 * serialized row differences, while star, note and delete change or remove the DataComparison
 * record itself. The script handlers work in order: DataScriptDraft generates a script and stores
 * it as a draft whose id DataScriptRun and DataScriptText then use. The nested classes hold lookup
 * state for snapshot connections and for projecting comparison results into list items.
 */
using System.Data;
using System.Text;
using System.Text.Json;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using Comparison;
using Microsoft.Extensions.DependencyInjection;
using DraraVia.Dto;
using DraraVia.Controllers;
using DraraVia.Models;
using DraraVia.Services;
using Npgsql;
using ScriptPlanning;

namespace WebApplication1.Stdio;

public partial class StdioDispatcher
{
    /// <summary>
    /// Returns one comparison's duration, its count of model rows, and counts grouped by status and
    /// by object type plus status. Rows whose Status is null are left out of both grouped counts
    /// but still counted in TotalTables, so the StatusCounts can add up to less than TotalTables.
    /// </summary>
    internal Task<object> DataComparisonStatistics(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var id = ctx.PathInt("id");
        // An unknown id does not throw: FirstOrDefault gives the default duration, and the counts
        // come back as zero or empty.
        var timeTakenMs = db.DataComparisons
            .Where(c => c.Id == id)
            .Select(c => c.Duration)
            .FirstOrDefault();
        var statusCounts = db.DataComparisonModels
            .Where(m => m.DataComparisonResultId == id && m.Status != null)
            .GroupBy(m => m.Status)
            .Select(g => new { Status = g.Key, Count = g.Count() })
            .ToList();
        var perObject = db.DataComparisonModels
            .Where(m => m.DataComparisonResultId == id && m.Status != null)
            .GroupBy(m => new { m.DifferenceObjectType, m.Status })
            .Select(g => new { ObjectType = g.Key.DifferenceObjectType, g.Key.Status, Count = g.Count() })
            .ToList();
        var total = db.DataComparisonModels.Count(m => m.DataComparisonResultId == id);
        return Task.FromResult<object>(new
        {
            DataComparisonResultId = id,
            TimeTakenMs = timeTakenMs,
            TotalTables = total,
            StatusCounts = statusCounts,
            PerObject = perObject
        });
    }

    /// <summary>
    /// Writes one comparison's column differences to request.Filename and returns null. A blank
    /// filename returns a message string instead. The format check is an exact match, so a Format
    /// other than "json" or "csv" writes no file and still returns null.
    /// </summary>
    internal Task<object> DataComparisonExport(DispatchContext ctx)
    {
        var id = ctx.PathInt("id");
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var request = ctx.Body<DataExportRequest>();
        if (string.IsNullOrWhiteSpace(request?.Filename))
            return Task.FromResult<object>("filename is required");
        // Ordering by schema and then by name keeps the same table order in both export formats.
        var tables = db.DataComparisonModels
            .Where(m => m.DataComparisonResultId == id)
            .OrderBy(m => m.XSchema)
            .ThenBy(m => m.Name)
            .ToList();
        if (request.Format == "json")
        {
            var data = tables.Select(model =>
            {
                // Each table's stored comparison is deserialized to get PairedColumns, whose
                // X-side names label the column differences by position.
                var comparison = Newtonsoft.Json.JsonConvert.DeserializeObject<DataCompare.DataComparison>(
                    model.SerliazedDataComparison, DataComparisonModel.SerializationSettings);
                // With null PairedColumns the list is empty, so every column falls back to a col_i
                // name.
                var columnNames = comparison.PairedColumns?
                    .Select(p => DataExportStripQuotes(p.XColumn?.Name ?? "")).ToList() ?? new List<string>();
                // ToList runs the database query before the JSON deserialization in Select, which
                // therefore runs in memory. That Select stays lazy and runs when the data is
                // serialized.
                var differenceRows = db.DataComparisonDifferenceModels
                    .Where(d => d.DataComparisonModelId == model.Id)
                    .OrderBy(d => d.Id)
                    .ToList()
                    .Select(row =>
                    {
                        var difference = Newtonsoft.Json.JsonConvert.DeserializeObject<DataCompare.DataRowDifference>(
                            row.SerializedComparison, DataComparisonDifferenceModel.SerializationSettings);
                        return new
                        {
                            Status = row.Status,
                            Columns = difference.ColumnDifferences.Select((col, i) => new
                            {
                                Column = i < columnNames.Count ? columnNames[i] : $"col_{i}",
                                XValue = (object)col.XValue,
                                YValue = (object)col.YValue,
                                Status = col.DataDiffStatus?.DisplayName
                            })
                        };
                    });
                return new
                {
                    Table = model.Name,
                    Schema = model.XSchema,
                    Status = model.Status,
                    Statistics = comparison.Statistics,
                    Rows = differenceRows
                };
            }).ToList();
            // The whole export is built in memory and written in one call, replacing any existing
            // file.
            System.IO.File.WriteAllText(request.Filename,
                Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented),
                Encoding.UTF8);
        }
        else if (request.Format == "csv")
        {
            // Passing append false truncates an existing file. The using declaration disposes and
            // flushes the writer when the csv branch ends.
            using var writer = new StreamWriter(request.Filename, false, Encoding.UTF8);
            // Each data line is one column difference. A row with three column differences
            // therefore gives three lines that repeat the table, schema and row status.
            writer.WriteLine("table,schema,row_status,column,x_value,y_value,column_status");
            foreach (var model in tables)
            {
                var comparison = Newtonsoft.Json.JsonConvert.DeserializeObject<DataCompare.DataComparison>(
                    model.SerliazedDataComparison, DataComparisonModel.SerializationSettings);
                var columnNames = comparison.PairedColumns?
                    .Select(p => DataExportStripQuotes(p.XColumn?.Name ?? "")).ToList() ?? new List<string>();
                var rows = db.DataComparisonDifferenceModels
                    .Where(d => d.DataComparisonModelId == model.Id)
                    .OrderBy(d => d.Id)
                    .ToList();
                foreach (var row in rows)
                {
                    var difference = Newtonsoft.Json.JsonConvert.DeserializeObject<DataCompare.DataRowDifference>(
                        row.SerializedComparison, DataComparisonDifferenceModel.SerializationSettings);
                    var differences = difference.ColumnDifferences;
                    for (int i = 0; i < differences.Count; i++)
                    {
                        var col = differences[i];
                        var columnName = i < columnNames.Count ? columnNames[i] : $"col_{i}";
                        // Every field goes through CsvEscape, and null names or values become
                        // empty fields.
                        writer.WriteLine(string.Join(",",
                            CsvEscape(model.Name ?? ""),
                            CsvEscape(model.XSchema ?? ""),
                            CsvEscape(row.Status ?? ""),
                            CsvEscape(columnName),
                            CsvEscape(((object)col.XValue)?.ToString() ?? ""),
                            CsvEscape(((object)col.YValue)?.ToString() ?? ""),
                            CsvEscape(col.DataDiffStatus?.DisplayName ?? "")));
                    }
                }
            }
        }
        return Task.FromResult<object>(null);
    }

    /// <summary>
    /// A missing body or IsStarred value clears the star, because it falls back to false. An
    /// unknown id changes nothing.
    /// </summary>
    internal Task<object> DataComparisonStar(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var result = db.DataComparisons.Find(ctx.PathInt("id"));
        if (result == null) return Task.FromResult<object>(null);
        result.IsStarred = ctx.Body<StarDataComparisonDto>()?.IsStarred ?? false;
        db.SaveChanges();
        return Task.FromResult<object>(null);
    }

    internal Task<object> DataComparisonNote(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var note = ctx.Body<NoteDto>();
        var result = db.DataComparisons.Find(ctx.PathInt("id"));
        if (result != null)
        {
            // A missing or whitespace-only note is stored as null, and any other note is trimmed.
            result.Note = string.IsNullOrWhiteSpace(note?.Note) ? null : note.Note.Trim();
            db.SaveChanges();
        }
        return Task.FromResult<object>(null);
    }

    /// <summary>
    /// An unknown id is ignored, and nothing is saved.
    /// </summary>
    internal Task<object> DataComparisonDelete(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var result = db.DataComparisons.Find(ctx.PathInt("id"));
        if (result != null)
        {
            db.DataComparisons.Remove(result);
            db.SaveChanges();
        }
        return Task.FromResult<object>(null);
    }

    /// <summary>
    /// GenerateDataScript returns the script together with the tables it could not script. The
    /// script is stored as a draft, and its id goes back to the caller for DataScriptRun or
    /// DataScriptText.
    /// </summary>
    internal Task<object> DataScriptDraft(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var draftService = ctx.Scope.GetRequiredService<IDataDraftScriptService>();
        var request = ctx.Body<DataScripting.DataScriptRequest>();
        var (script, errorTables) = GenerateDataScript(db, request);
        var draftId = draftService.AddDraft(script);
        // This counts pieces separated by '\n'. "a\nb" gives 2, and an empty script still gives 1.
        var lineCount = script.Split('\n').Length;
        return Task.FromResult<object>(new { DraftId = draftId, LineCount = lineCount, ErrorTables = errorTables });
    }

    internal Task<object> DataScriptRun(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var draftService = ctx.Scope.GetRequiredService<IDataDraftScriptService>();
        var request = ctx.Body<DataScriptRunRequest>();
        // A missing body or DraftId becomes -1. Any null or empty draft is reported as not found.
        var script = draftService.GetDraft(request?.DraftId ?? -1);
        if (string.IsNullOrEmpty(script))
            return Task.FromResult<object>(new { success = false, error = "Script not found." });
        var connection = db.ConnectionDetails.Find(request?.ConnectionId);
        if (connection == null)
            return Task.FromResult<object>(new { success = false, error = "Connection not found." });
        try
        {
            // The connection string is built from the stored connection details and the requested
            // database name.
            using var conn = new NpgsqlConnection(connection.ToConnectionString(request?.DatabaseName));
            conn.Open();
            using var cmd = new NpgsqlCommand(script, conn);
            // The whole draft runs as one command with a timeout of 300 seconds.
            cmd.CommandTimeout = 300;
            cmd.ExecuteNonQuery();
            return Task.FromResult<object>(new { success = true });
        }
        catch (Exception ex)
        {
            return Task.FromResult<object>(new { success = false, error = ex.Message });
        }
    }

    /// <summary>
    /// Returns the stored draft text as it is. A missing id is looked up as -1.
    /// </summary>
    internal Task<object> DataScriptText(DispatchContext ctx)
    {
        var draftService = ctx.Scope.GetRequiredService<IDataDraftScriptService>();
        var request = ctx.Body<DataScriptTextRequest>();
        var script = draftService.GetDraft(request?.DraftId ?? -1);
        return Task.FromResult<object>(script);
    }

    /// <summary>
    /// Used by routes that need no result.
    /// </summary>
    internal Task<object> ReturnNothing(DispatchContext ctx)
    {
        return Task.FromResult<object>(null);
    }

    /// <summary>
    /// The dynamic value's SerializedComparison is cast to string, deserialized as a ComparisonDto,
    /// and converted with ToComparison.
    /// </summary>
    internal Comparison.Comparison DeserializeComparison(dynamic c)
    {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<ComparisonDto>((string)c.SerializedComparison,
            ComparisonModel.SerializationSettings).ToComparison();
    }

    /// <summary>
    /// Carries the context and database so a snapshot id can be resolved to that snapshot's
    /// ConnectionDetailsId.
    /// </summary>
    private sealed class SnapshotConnectionLookup
    {
        public DispatchContext ctx;
        public PgCompareContext db;

        internal int? GetSnapshotConnectionId(int? snapshotId)
        {
            // A null snapshot id returns null without querying the database.
            if (!snapshotId.HasValue) return null;
            return db.Snapshots.Where(s => s.Id == snapshotId.Value)
                .Select(s => s.ConnectionDetailsId).FirstOrDefault();
        }
    }

    private sealed class ComparisonListProjection
    {
        /// <summary>
        /// Maps snapshot id to connection id and must be filled before the lookup methods are
        /// called.
        /// </summary>
        public Dictionary<int, int> snapshotConnections;
        public List<int> pipelineOwned;

        /// <summary>
        /// Returns null when the snapshot id is null or absent from the map, so list items show no
        /// connection rather than failing.
        /// </summary>
        internal int? LookupSnapshotConnectionId(int? snapshotId)
        {
            int connId;
            return snapshotId.HasValue && snapshotConnections.TryGetValue(snapshotId.Value, out connId)
                ? connId
                : (int?)null;
        }

        /// <summary>
        /// This predicate is used to filter out results whose ids are in pipelineOwned.
        /// List.Contains checks each entry in turn.
        /// </summary>
        internal bool IsNotPipelineOwned(ComparisonResult c)
        {
            return !pipelineOwned.Contains(c.Id);
        }

        /// <summary>
        /// Options parsed from the stored ComparisonOptions supply the source types and deploy
        /// scripts. The X and Y source types default to "live" when options or the values are
        /// missing, and CreatedAt is sent as local time in the round-trip "o" format.
        /// </summary>
        internal object ToComparisonListItem(ComparisonResult c)
        {
            var options = ParseComparisonOptions(c.ComparisonOptions);
            return new
            {
                Id = c.Id,
                CreatedAt = c.CreatedAt.ToLocalTime().ToString("o"),
                Status = c.Status,
                ProjectId = c.ProjectId,
                IsSingleSchemaComparison = c.IsSingleSchemaComparison,
                XSnapshotId = c.XSnapshotId,
                XConnectionDetailsId = LookupSnapshotConnectionId(c.XSnapshotId),
                XDatabaseName = c.XDatabaseName,
                XSchemaName = c.XSchemaName,
                XSourceType = options?.XSourceType ?? "live",
                XFilePath = options?.XFilePath,
                YSnapshotId = c.YSnapshotId,
                YConnectionDetailsId = LookupSnapshotConnectionId(c.YSnapshotId),
                YDatabaseName = c.YDatabaseName,
                YSchemaName = c.YSchemaName,
                YSourceType = options?.YSourceType ?? "live",
                YFilePath = options?.YFilePath,
                InProgress = c.InProgress,
                Duration = c.Duration,
                IsStarred = c.IsStarred,
                Note = c.Note,
                PreDeployScript = options?.PreDeployScript,
                PostDeployScript = options?.PostDeployScript,
                PreDeployScriptPath = options?.PreDeployScriptPath,
                PostDeployScriptPath = options?.PostDeployScriptPath,
                PreDeployScriptSource = options?.PreDeployScriptSource,
                PostDeployScriptSource = options?.PostDeployScriptSource
            };
        }
    }

    private sealed partial class ComparisonEventsState
    {
        /// <summary>
        /// These fields hold the comparison id, the sinceId value and the comparison service for
        /// this partial class's other members.
        /// </summary>
        public int id;
        public int sinceId;
        public IComparisonService svc;
    }
}
