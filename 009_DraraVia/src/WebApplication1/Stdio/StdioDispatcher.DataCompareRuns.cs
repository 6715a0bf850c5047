/*
 * Builds a list of table pairs to compare across two database connections, then runs a row-level
 * data comparison and stores its results while it runs. BuildDataCompareDraft snapshots both
 * catalogs and picks key columns for each pair, either from stored per-table configs or from the
 * primary key, the first unique constraint or a unique index. It keeps only pairs that have keys
 * on both sides and saves them as a draft. RunDataComparison creates a result record, builds a new
 * draft or filters a stored one, and hands callbacks to the comparison creator. listAdd opens a
 * per-table model and transaction, comparisonCallback writes each kept row difference, and
 * finalize commits and saves the table's final statistics. These callbacks share currentModel,
 * cmd, transaction and the parameters, so listAdd must run for a table before that table's row
 * callbacks or finalize.
 */
using System.Data.Common;
using System.Diagnostics;
using Catalogs;
using DatabaseObjects;
using DatabaseObjects.Postgres;
using Microsoft.Extensions.DependencyInjection;
using DataCompare;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Npgsql;
using DraraVia.Controllers;
using WebApplication1;
using DraraVia.Models;
using DraraVia.Services;
using Comparison.Comparers.Cluster;
using TaskStatus = DraraVia.Models.TaskStatus;

namespace WebApplication1.Stdio;

public partial class StdioDispatcher
{
    /// <summary>
    /// Returns the id that AddDraft gives the new draft. It throws when the project or either
    /// connection is missing.
    /// </summary>
    private static int BuildDataCompareDraft(int projectId, PgCompareContext db, ISnapshotter snapshotter, IDataComparisonCreator dataComparisonCreator, IDraftDataCompareOptionsService draftService)
    {
        var project = db.DataProjects.Find(projectId) ?? throw new InvalidOperationException($"Data project {projectId} not found.");

        // A missing connection id and a deleted connection both give null here, so the checks
        // below treat them the same.
        ConnectionDetails? source = project.XConnectionId.HasValue ? db.ConnectionDetails.Find(project.XConnectionId.Value) : null;
        ConnectionDetails? target = project.YConnectionId.HasValue ? db.ConnectionDetails.Find(project.YConnectionId.Value) : null;

        if (source == null)
        {
            throw new InvalidOperationException("Source connection is not configured or has been deleted.");
        }

        if (target == null)
        {
            throw new InvalidOperationException("Target connection is not configured or has been deleted.");
        }

        // Both snapshots use the project's one set of snapshot options, but each side reads its
        // own database.
        PgCatalog snapshotX = snapshotter.TakeSnapshotForDataComparison(source, project.GetSnapshotOptions(), project.XDatabaseToCompare, null, null);
        PgCatalog snapshotY = snapshotter.TakeSnapshotForDataComparison(target, project.GetSnapshotOptions(), project.YDatabaseToCompare, null, null);

        // Configs are keyed by "schema.name" of the X-side table, matching the key built below.
        var tableConfigs = DeserializeDataTableConfigs(project.SerializedTableConfigs);

        IEnumerable<DataComparable> dataComparables = dataComparisonCreator
            .GetDraftComparisonOptions(snapshotX, snapshotY, project.XSchemaToCompare, project.YSchemaToCompare)
            .Select((pair, i) =>
            {
                IRelation xObj = pair.CreateX();
                IRelation yObj = pair.CreateY();
                var key = $"{pair.XSchemaName}.{pair.XName}";

                List<ColumnName> xSortColumns;
                List<ColumnName> ySortColumns;
                List<string> excludeColumns;
                // Defaults apply when no config is stored: identical rows are skipped and the
                // other three kinds of row are kept.
                bool ignoreIdenticalRows = true, ignoreNewRows = false, ignoreDifferentRows = false, ignoreDeletedRows = false;

                // A stored config's key lists win even when they are null. A null list makes the
                // pair fail the key filter after the Select.
                if (tableConfigs.TryGetValue(key, out DataObjectTableConfig? tableConfig))
                {
                    xSortColumns = tableConfig.XKeyColumns?.Select(c => new ColumnName { Name = c }).ToList();
                    ySortColumns = tableConfig.YKeyColumns?.Select(c => new ColumnName { Name = c }).ToList();
                    excludeColumns = tableConfig.ExcludeColumns ?? new List<string>();
                    ignoreIdenticalRows = tableConfig.IgnoreIdenticalRows;
                    ignoreNewRows = tableConfig.IgnoreNewRows;
                    ignoreDifferentRows = tableConfig.IgnoreDifferentRows;
                    ignoreDeletedRows = tableConfig.IgnoreDeletedRows;
                }
                else
                {
                    excludeColumns = new List<string>();

                    // Relations that are not tables keep null sort columns, so the key filter
                    // drops them.
                    IList<IColumnName> xSortCols = null;
                    IList<IColumnName> ySortCols = null;

                    if (xObj is ITable xTable)
                    {
                        // A primary key whose Columns is null falls through to the first unique
                        // constraint. A primary key with an empty column list does not fall
                        // through; it reaches the unique-index search through the Count check
                        // instead.
                        IList<IColumnName> xKeyCols = xTable.PrimaryKeyConstraint?.Columns
                            ?? xTable.UniqueConstraints?.FirstOrDefault()?.Columns;

                        if (xKeyCols == null || xKeyCols.Count == 0)
                            xKeyCols = SearchDataIndexColumns(snapshotX, xTable);

                        xSortCols = xKeyCols;
                    }

                    if (yObj is ITable yTable)
                    {
                        IList<IColumnName> yKeyCols = yTable.PrimaryKeyConstraint?.Columns
                            ?? yTable.UniqueConstraints?.FirstOrDefault()?.Columns;

                        if (yKeyCols == null || yKeyCols.Count == 0)
                            yKeyCols = SearchDataIndexColumns(snapshotY, yTable);

                        ySortCols = yKeyCols;
                    }

                    // ToList already yields a List<ColumnName>, so the cast keeps the value, and a
                    // null source stays null.
                    xSortColumns = xSortCols?.Select(c => new ColumnName { SchemaName = c.SchemaName, Name = c.Name }).ToList() as List<ColumnName>;
                    ySortColumns = ySortCols?.Select(c => new ColumnName { SchemaName = c.SchemaName, Name = c.Name }).ToList() as List<ColumnName>;

                    // On this branch there is no stored config, so the CSV fields below take their
                    // defaults: no path, "," as delimiter, and a header row.
                    tableConfig = null;
                }

                // Id is the position in the creator's sequence, assigned before filtering and
                // sorting. Ids therefore may have gaps, and they are what IncludedComparables is
                // matched against when a stored draft is rerun.
                return new DataComparable
                {
                    Id = i,
                    XObject = xObj,
                    XSortColumns = xSortColumns,
                    YObject = yObj,
                    YSortColumns = ySortColumns,
                    SourceType = pair.SourceType,
                    ExcludeColumns = excludeColumns,
                    IgnoreIdenticalRows = ignoreIdenticalRows,
                    IgnoreNewRows = ignoreNewRows,
                    IgnoreDifferentRows = ignoreDifferentRows,
                    IgnoreDeletedRows = ignoreDeletedRows,
                    XCsvFilePath = tableConfig?.XCsvFilePath,
                    YCsvFilePath = tableConfig?.YCsvFilePath,
                    XCsvDelimiter = tableConfig?.XCsvDelimiter ?? ",",
                    YCsvDelimiter = tableConfig?.YCsvDelimiter ?? ",",
                    XCsvHasHeader = tableConfig?.XCsvHasHeader ?? true,
                    YCsvHasHeader = tableConfig?.YCsvHasHeader ?? true,
                };
            });

        // `?.Count > 0` is false for null, so both sides need at least one key column. For
        // example, a pair whose X side is a view has null XSortColumns and is dropped.
        dataComparables = dataComparables.Where(d => d.XSortColumns?.Count > 0 && d.YSortColumns?.Count > 0);
        // Null schemas and names sort as empty strings.
        dataComparables = dataComparables.OrderBy(p => p.SourceType).ThenBy(p => p.XObject?.SchemaName ?? "").ThenBy(p => p.XObject?.Name ?? "");

        // ToList forces the lazy Select, so the per-pair key lookups run here, once.
        return draftService.AddDraft(dataComparables.ToList());
    }

    /// <summary>
    /// Returns an empty list, not null, when the table has no indexes or none of them is unique.
    /// The caller then has zero key columns and the pair is filtered out. When several unique
    /// indexes exist, the first in the catalog's list is used.
    /// </summary>
    private static List<IColumnName>? SearchDataIndexColumns(PgCatalog snapshot, ITable table)
    {
        if (snapshot.PgIndexesByTable.ContainsKey(new Oid(table.Oid)))
        {
            var uniqueIndex = snapshot.PgIndexesByTable[new Oid(table.Oid)].FirstOrDefault(i => i.IndIsUnique);
            if (uniqueIndex != null)
            {
                // IndexRelId locates the index's own class entry. The built index's columns are
                // copied into a new list.
                return new List<IColumnName>(IndexFactory.CreateIndex(snapshot, snapshot.PgClasses[uniqueIndex.IndexRelId]).Columns);
            }
        }
        return new List<IColumnName>();
    }

    /// <summary>
    /// Blank text, JSON that deserializes to null, and text that fails to parse all yield an empty
    /// dictionary. A bad config therefore falls back to defaults instead of failing the run.
    /// </summary>
    private static Dictionary<string, DataObjectTableConfig> DeserializeDataTableConfigs(string serialized)
    {
        if (string.IsNullOrWhiteSpace(serialized))
        {
            return new Dictionary<string, DataObjectTableConfig>(StringComparer.OrdinalIgnoreCase);
        }

        try
        {
            return JsonConvert.DeserializeObject<Dictionary<string, DataObjectTableConfig>>(serialized)
                ?? new Dictionary<string, DataObjectTableConfig>(StringComparer.OrdinalIgnoreCase);
        }
        catch
        {
            return new Dictionary<string, DataObjectTableConfig>(StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// All work runs synchronously; the closing await only awaits an already completed task. Errors
    /// after the try begins are caught and recorded on the result and task. Errors earlier, such as
    /// in the first SaveChanges, propagate to the caller.
    /// </summary>
    private static async Task RunDataComparison(IServiceProvider scope, int taskId, int projectId, DataComparableOptions? opts)
    {
        var db = scope.GetRequiredService<PgCompareContext>();
        var taskService = scope.GetRequiredService<ITaskService>();
        var sentryLogger = scope.GetRequiredService<ISentryLogger>();

        var task = taskService.GetTaskById(taskId);

        // A fresh selection (DraftId 0) with an empty included list is treated as no options, so a
        // new draft is built from the project. A null list does not match `== 0` and keeps opts.
        if (opts != null && opts.DraftId == 0)
        {
            if (opts.IncludedComparables?.Count == 0)
            {
                opts = null;
            }
        }

        // Status starts as "Identical" and is raised later by persistRunningState. Saving now
        // gives result.Id, which the table models and events need.
        var result = new DataComparisonResult { CreatedAt = DateTime.UtcNow, DataProjectId = projectId, Status = "Identical", InProgress = true };
        db.DataComparisons.Add(result);
        db.SaveChanges();
        task.ResourceId = result.Id;

        taskService.AddProgressMessage(taskId, "Reading database catalogs");
        var dataProject = db.DataProjects.FirstOrDefault(p => p.DataProjectId == projectId);

        var sw = Stopwatch.StartNew();
        try
        {
            var tableConfigs = DeserializeDataTableConfigs(dataProject?.SerializedTableConfigs);

            // Difference rows are inserted through plain ADO.NET commands on the context's own
            // connection rather than through EF change tracking.
            var connection = db.Database.GetDbConnection();
            connection.Open();

            // These locals are shared by the closures below. listAdd resets them for each table,
            // and finalize clears currentModel.
            DataComparisonModel currentModel = null;
            DbCommand cmd = null;
            DbTransaction transaction = null;
            DbParameter modelIdParam = null;
            DbParameter statusParam = null;
            DbParameter serializedParam = null;
            int rowsInBatch = 0;

            void emitTableState()
            {
                // Does nothing between tables, after finalize has cleared the model.
                if (currentModel == null) return;
                EmitEvent("dataComparison:tableState", new
                {
                    dataComparisonResultId = result.Id,
                    comparison = new
                    {
                        id = currentModel.Id,
                        differenceObjectType = currentModel.DifferenceObjectType,
                        statistics = new { identical = currentModel.Identical, different = currentModel.Different, onlyInX = currentModel.OnlyInX, onlyInY = currentModel.OnlyInY },
                        name = currentModel.Name,
                        xSchema = currentModel.XSchema,
                        ySchema = currentModel.YSchema,
                        status = currentModel.Status,
                        X = currentModel.X,
                        Y = currentModel.Y,
                        diffLimitExceeded = currentModel.DiffLimitExceeded,
                    },
                });
            }

            // Copies the comparison's current status and statistics into the active model, saves
            // and emits. result.Status changes only once, to the first non-Identical table status.
            // Later tables do not overwrite it. SaveChanges also stores that tracked result
            // change.
            Action<DataComparison> persistRunningState = (DataComparison dc) =>
            {
                currentModel.Status = dc.DataDiffStatus.DisplayName;
                if (result.Status == "Identical" && currentModel.Status != "Identical")
                {
                    result.Status = currentModel.Status;
                }
                currentModel.Identical = dc.Statistics.Identical;
                currentModel.Different = dc.Statistics.Different;
                currentModel.OnlyInX = dc.Statistics.OnlyInX;
                currentModel.OnlyInY = dc.Statistics.OnlyInY;
                currentModel.DiffLimitExceeded = dc.DiffLimitExceeded;
                currentModel.StatsPopulated = true;
                currentModel.SerliazedDataComparison = JsonConvert.SerializeObject(dc, DataComparisonModel.SerializationSettings);
                db.SaveChanges();
                emitTableState();
            };

            // Runs when a table starts. Saving the model first gives it the generated Id that
            // every inserted difference row references. One prepared command with three parameters
            // is then reused for all rows of the table.
            Action<DataComparison> listAdd = (DataComparison dc) =>
            {
                currentModel = new DataComparisonModel
                {
                    DataComparisonResultId = result.Id,
                    Name = dc.Name,
                    XSchema = dc.XObject?.SchemaName,
                    YSchema = dc.YObject?.SchemaName,
                    DifferenceObjectType = dc.ComparisonObjectType.DisplayName,
                    X = dc.XObject?.Oid,
                    Y = dc.YObject?.Oid,
                    Status = dc.DataDiffStatus.DisplayName,
                    Identical = dc.Statistics.Identical,
                    Different = dc.Statistics.Different,
                    OnlyInX = dc.Statistics.OnlyInX,
                    OnlyInY = dc.Statistics.OnlyInY,
                    DiffLimitExceeded = dc.DiffLimitExceeded,
                    StatsPopulated = true,
                    SerliazedDataComparison = JsonConvert.SerializeObject(dc, DataComparisonModel.SerializationSettings),
                };

                db.DataComparisonModels.Add(currentModel);
                db.SaveChanges();
                emitTableState();

                rowsInBatch = 0;
                transaction = connection.BeginTransaction();
                cmd = connection.CreateCommand();
                cmd.Transaction = transaction;
                cmd.CommandText = @"INSERT INTO DataComparisonDifferenceModels (DataComparisonModelId, Status, SerializedComparison) VALUES (@DataComparisonModelId, @Status, @SerializedComparison)";
                modelIdParam = cmd.CreateParameter();
                modelIdParam.ParameterName = "@DataComparisonModelId";
                statusParam = cmd.CreateParameter();
                statusParam.ParameterName = "@Status";
                serializedParam = cmd.CreateParameter();
                serializedParam.ParameterName = "@SerializedComparison";
                cmd.Parameters.Add(modelIdParam);
                cmd.Parameters.Add(statusParam);
                cmd.Parameters.Add(serializedParam);
            };

            // Commits the rows still pending since the last batch, then saves the final
            // statistics. Clearing currentModel makes emitTableState a no-op until the next
            // listAdd.
            Action<DataComparison> finalize = (DataComparison dc) =>
            {
                transaction.Commit();

                if (dc.DiffLimitExceeded)
                {
                    taskService.AddProgressMessage(taskId,
                        $"'{dc.Name}' exceeded the per-table difference limit; comparison stopped early. Check the table's key columns — an unsuitable or non-unique key can produce runaway differences.");
                }
                persistRunningState(dc);
                currentModel = null;
            };

            // The config is looked up for each row by the X side's "schema.name". With no config,
            // identical rows are skipped and all others are written, matching the draft defaults.
            Action<DataRowDifference, DataComparison> comparisonCallback = (DataRowDifference rowDiff, DataComparison dc) =>
            {
                var tableKey = $"{dc.XObject?.SchemaName}.{dc.XObject?.Name}";
                tableConfigs.TryGetValue(tableKey, out DataObjectTableConfig? tableConfig);

                // `?? true` means a missing config skips identical rows, while the other three
                // filters need an explicit true.
                if ((tableConfig?.IgnoreIdenticalRows ?? true) && rowDiff.DataDiffStatus == DataDiffStatus.Identical)
                    return;

                if (tableConfig?.IgnoreDeletedRows == true && rowDiff.DataDiffStatus == DataDiffStatus.OnlyInY)
                    return;

                if (tableConfig?.IgnoreNewRows == true && rowDiff.DataDiffStatus == DataDiffStatus.OnlyInX)
                    return;

                if (tableConfig?.IgnoreDifferentRows == true && rowDiff.DataDiffStatus == DataDiffStatus.Different)
                    return;

                // Skipped rows return before this point, so they never count toward the batch
                // size.
                modelIdParam.Value = currentModel.Id;
                statusParam.Value = rowDiff.DataDiffStatus.DisplayName;
                serializedParam.Value = JsonConvert.SerializeObject(rowDiff, DataComparisonDifferenceModel.SerializationSettings);

                cmd.ExecuteNonQuery();

                // Every 5000 written rows the batch is committed, interim statistics are saved and
                // emitted, and a new transaction is attached to the same command. For example,
                // 12,000 written rows commit here at 5,000 and 10,000, and the last 2,000 commit
                // in finalize.
                if (++rowsInBatch >= 5000)
                {
                    transaction.Commit();
                    persistRunningState(dc);
                    transaction = connection.BeginTransaction();
                    cmd.Transaction = transaction;
                    rowsInBatch = 0;
                }
            };

            var draftsService = scope.GetRequiredService<IDraftDataCompareOptionsService>();
            var snapshotter = scope.GetRequiredService<ISnapshotter>();
            var dataComparisonCreator = scope.GetRequiredService<IDataComparisonCreator>();

            // Without opts, a new draft is built from the project and then read back. With opts,
            // the stored draft is filtered to the chosen Ids; a null list selects nothing.
            var options = opts is null
                ? draftsService.GetDraft(BuildDataCompareDraft(projectId, db, snapshotter, dataComparisonCreator, draftsService))
                : draftsService.GetDraft(opts.DraftId).Where(d => (opts.IncludedComparables ?? []).Contains(d.Id)).ToList();

            // Each connection string combines that side's connection with its own database. The
            // cancellation predicate reads task.TaskStatus each time it is called, and the
            // project's MaxParallelConnections is passed through.
            dataComparisonCreator.CreateDataComparison(options, db.ConnectionDetails.Find(dataProject.XConnectionId).ToConnectionString(dataProject.XDatabaseToCompare),
                                                        db.ConnectionDetails.Find(dataProject.YConnectionId).ToConnectionString(dataProject.YDatabaseToCompare), listAdd, finalize, comparisonCallback, (progress) =>
                                                        {
                                                            taskService.AddProgressMessage(taskId, progress);
                                                        }, () => { return task.TaskStatus == TaskStatus.Cancelled; }, dataProject.MaxParallelConnections);

            sw.Stop();

            // The connection is closed here only on the success path.
            connection.Close();

            result.InProgress = false;
            result.Duration = sw.ElapsedMilliseconds;

            // A cancelled run removes its result record instead of keeping partial results. The
            // done event still carries the id and "Cancelled".
            if (task.TaskStatus == TaskStatus.Cancelled)
            {
                result.Status = "Cancelled";
                db.DataComparisons.Remove(result);
            }

            db.SaveChanges();

            // A status of Cancelled is kept; any other status becomes Success.
            task.TaskStatus = task.TaskStatus == TaskStatus.Cancelled ? TaskStatus.Cancelled : TaskStatus.Success;
            taskService.AddProgressMessage(taskId, "Data Comparison Complete");

            EmitEvent("dataComparison:done", new { resultId = result.Id, status = result.Status });
        }
        catch (Exception e)
        {
            // On failure the result is saved as "Failed", the task gets Fail and the exception
            // message, and the done event is still emitted so listeners learn the run ended.
            sentryLogger.LogException(e);
            result.InProgress = false;
            result.Status = "Failed";
            db.SaveChanges();
            task.TaskStatus = TaskStatus.Fail;
            task.ErrorMessage = e.Message;
            EmitEvent("dataComparison:done", new { resultId = result.Id, status = result.Status });
        }

        await Task.CompletedTask;
    }
}
