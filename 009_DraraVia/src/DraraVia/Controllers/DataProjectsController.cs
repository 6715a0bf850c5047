/*
 * Exposes an HTTP API for data projects, each pairing an X and a Y connection, database and schema
 * whose row data is compared table by table. The CRUD endpoints read and write DataProjects
 * through the EF context and return a shaped payload that summarises each project's latest
 * finished comparison. A draft step snapshots both databases, pairs their objects and picks key
 * columns, either from stored per-table configs or from primary keys, unique constraints or unique
 * indexes. The draft service stores the resulting list under an integer id. Running a comparison
 * enqueues a background job that builds or reuses a draft, writes row differences to the database
 * through callbacks, and records status, duration and task progress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using DatabaseObjects.Postgres;
using DraraVia.Models;
using DraraVia.Services;
using DatabaseObjects;
using Catalogs;
using DataCompare;
using Utils;
using Newtonsoft.Json;
using DataCompare.Sources;

namespace DraraVia.Controllers
{
    [Route("api/[controller]")]
    public class DataProjectsController : Controller
    {
        /// <summary>
        /// EF context used both for entity reads and writes and, in CreateComparison, for its
        /// underlying raw connection.
        /// </summary>
        private readonly PgCompareContext m_Context;
        private readonly IDataComparisonCreator m_DataComparisonCreator;
        /// <summary>
        /// Holds draft comparable lists keyed by the integer id returned from AddDraft, so a later
        /// compare request can pick entries from a draft by DraftId.
        /// </summary>
        private readonly IDraftDataCompareOptionsService m_DraftDataCompareOptions;
        private readonly ILicenceService m_LicenceService;
        private readonly ILogger<ProjectsController> m_Logger;
        private readonly ISentryLogger m_SentryLogger;
        /// <summary>
        /// Reads catalog snapshots of the X and Y databases, which drive object pairing and
        /// key-column discovery.
        /// </summary>
        private readonly ISnapshotter m_Snapshotter;
        /// <summary>
        /// Tracks background tasks: job id, progress messages, status and the resource each task
        /// produced.
        /// </summary>
        private readonly ITaskService m_TaskService;

        public DataProjectsController(PgCompareContext context,
            IComparisonCreator comparisonCreator,
            ITaskService taskService,
            ILicenceService licenceService,
            IDataComparisonCreator dataComparisonCreator,
            IDraftDataCompareOptionsService draftDataCompareOptionsService,
            ISnapshotter snapshotter,
            ILogger<ProjectsController> logger,
            ISentryLogger sentryLogger
        )
        {
            m_Context = context;
            m_LicenceService = licenceService;
            m_DataComparisonCreator = dataComparisonCreator;
            m_Logger = logger;
            m_SentryLogger = sentryLogger;
            m_TaskService = taskService;
            m_DraftDataCompareOptions = draftDataCompareOptionsService;
            m_Snapshotter = snapshotter;
        }

        [HttpGet]
        public JsonResult Get()
        {
            // The query is deferred, so the projection below runs GetProjectPayload once per
            // project while the JSON result is serialized.
            var projects = m_Context.DataProjects.OrderBy(p => p.Name);

            var jsonResult = Json(projects.Select(project => GetProjectPayload(project, m_Context)));

            jsonResult.StatusCode = 200;
            return jsonResult;
        }

        /// <summary>
        /// Builds the API shape of one project and issues further queries for its finished
        /// comparisons and both connection names. Example: a project with no finished comparisons
        /// reports LastExecuted as its own CreatedAt and LastResult as null.
        /// </summary>
        private static object GetProjectPayload(DataProject project, PgCompareContext context)
        {
            // Only finished comparisons count, so a run still in progress does not change
            // LastExecuted or LastResult.
            var comparisons = context.DataComparisons
                .Where(c => c.DataProjectId == project.DataProjectId && c.InProgress == false)
                .OrderByDescending(c => c.CreatedAt)
                .ToList();

            int numberOfComparisons = comparisons.Count();

            // Newest first, so First() is the most recent finished run.
            DateTime lastComparisonDate = numberOfComparisons > 0 ? comparisons.First().CreatedAt : project.CreatedAt;

            // Connection names fall back to an empty string when the referenced connection row
            // does not exist.
            return new
            {
                project.Name,
                project.DataProjectId,
                project.XConnectionId,
                project.XDatabaseToCompare,
                project.XSchemaToCompare,
                project.YConnectionId,
                project.YDatabaseToCompare,
                project.YSchemaToCompare,
                project.SerializedTableConfigs,
                LastExecuted = lastComparisonDate,
                LastResult = numberOfComparisons > 0 ? comparisons.First().Status : null,
                XConnectionName = context.ConnectionDetails.FirstOrDefault(c => c.Id == project.XConnectionId)?.Name ?? string.Empty,
                YConnectionName = context.ConnectionDetails.FirstOrDefault(c => c.Id == project.YConnectionId)?.Name ?? string.Empty
            };
        }

        [HttpGet("{projectId}", Name = "GetDataProject")]
        public IActionResult Get(int projectId)
        {
            // FindProject returns null for an unknown id, which maps to 404 here.
            var project = FindProject(projectId);
            if (project == null)
            {
                return NotFound();
            }

            var jsonResult = Json(GetProjectPayload(project, m_Context));
            jsonResult.StatusCode = 200;
            return jsonResult;
        }

        [HttpGet("{dataProjectId}/comparisons", Name = "GetDataProjectComparisons")]
        public IActionResult GetDataProjectComparisons(int dataProjectId)
        {
            // Returns every comparison for the id, including in-progress ones, newest first; an
            // unknown project id yields an empty array rather than 404.
            var comparisons = m_Context.DataComparisons
                .Where(d => d.DataProjectId == dataProjectId)
                .OrderByDescending(d => d.CreatedAt);

            var jsonResult = Json(comparisons.Select(c => GetComparisonObject(c)));

            jsonResult.StatusCode = 200;
            return jsonResult;
        }

        /// <summary>
        /// Shapes one comparison result for JSON; a null input passes through as null.
        /// </summary>
        private static object GetComparisonObject(DataComparisonResult c)
        {
            if (c == null) return null;
            // Date is converted from the stored value to server local time and written in the ISO
            // 8601 round-trip "o" format, which keeps the offset.
            return new
            {
                Id = c.Id,
                Date = c.CreatedAt.ToLocalTime().ToString("o"),
                c.Status,
                c.DataProjectId,
                c.IsSingleSchemaComparison,
                c.XDatabaseName,
                c.XSchemaName,
                c.YDatabaseName,
                c.YSchemaName,
                c.InProgress,
                c.Duration,
                c.IsStarred
            };
        }

        [HttpPost("{projectId}/compare")]
        public IActionResult Compare(int projectId, [FromBody] DataComparableOptions? dataComparableOptions)
        {
            // With an inactive licence the response is a normal 200 JSON object with TaskCreated
            // false, not an error status, and no task is created.
            if (!m_LicenceService.GetLicenceInfo().LicenceActive)
            {
                return Json(new { TaskCreated = false });
            }

            string jobId = StartComparisonJob(projectId, dataComparableOptions);

            // Answers 202 with a Location pointing at the GetTask route, so the client polls that
            // task for progress.
            return AcceptedAtRoute("GetTask", new { taskId = jobId }, new { });
        }

        [HttpGet("{projectId}/draft")]
        public IActionResult DraftDataCompareObjects(int projectId)
        {
            // Each call takes fresh snapshots of both databases and stores a new draft, so
            // repeated calls produce new draft ids.
            var projectConfigId = DraftCompareDataOptions(projectId);
            var jsonResult = Json(new
            {
                DraftId = projectConfigId,
                Compares = m_DraftDataCompareOptions.GetDraft(projectConfigId)
            });

            jsonResult.StatusCode = 200;
            return jsonResult;
        }

        /// <summary>
        /// Builds the draft comparable list for a project and returns its draft id; also used by
        /// CreateComparison when no explicit selection is given. The project and both connections
        /// must exist, because the code dereferences them without null checks.
        /// </summary>
        public int DraftCompareDataOptions(int projectId)
        {
            DataProject project = m_Context.DataProjects.Find(projectId);
            var snapshotOfX = m_Snapshotter.TakeSnapshotForDataComparison(m_Context.ConnectionDetails.Find(project.XConnectionId), project.GetSnapshotOptions(), project.XDatabaseToCompare);
            var snapshotOfY = m_Snapshotter.TakeSnapshotForDataComparison(m_Context.ConnectionDetails.Find(project.YConnectionId), project.GetSnapshotOptions(), project.YDatabaseToCompare);

            // Per-table settings keyed as "schema.name" of the X object; an empty or unparsable
            // value gives an empty map, so every table falls back to key detection.
            var tableConfigs = DeserializeTableConfigs(project.SerializedTableConfigs);

            // Select is lazy; the projection runs once, when the filtered and sorted sequence is
            // materialised with ToList at the AddDraft call. The index i is the position before
            // filtering, so surviving Ids stay unique but may have gaps.
            var comparables = m_DataComparisonCreator.GetDraftComparisonOptions(snapshotOfX, snapshotOfY, project.XSchemaToCompare, project.YSchemaToCompare).Select((p, i) =>
            {
                var x = p.CreateX();
                var y = p.CreateY();

                // The key uses only the X side's schema and name; it must match the keys written
                // by PatchTableConfigs.
                string objectKey = p.XSchemaName + "." + p.XName;
                List<ColumnName>? xSortColumns;
                List<ColumnName>? ySortColumns;
                List<string> excludeColumns;
                // Defaults used when no config exists: identical rows are hidden, and new,
                // different and deleted rows are shown.
                bool ignoreIdenticalRows = true;
                bool ignoreNewRows = false;
                bool ignoreDifferentRows = false;
                bool ignoreDeletedRows = false;

                // On a miss, config is left null, which is why the CSV settings further down fall
                // back to comma delimiters and header rows.
                if (tableConfigs.TryGetValue(objectKey, out var config))
                {
                    // Configured key columns are plain names without a schema; a null key list
                    // stays null and causes the comparable to be filtered out later.
                    xSortColumns = config.XKeyColumns?.Select(c => new ColumnName { Name = c }).ToList();
                    ySortColumns = config.YKeyColumns?.Select(c => new ColumnName { Name = c }).ToList();
                    excludeColumns = config.ExcludeColumns ?? new List<string>();
                    ignoreIdenticalRows = config.IgnoreIdenticalRows;
                    ignoreNewRows = config.IgnoreNewRows;
                    ignoreDifferentRows = config.IgnoreDifferentRows;
                    ignoreDeletedRows = config.IgnoreDeletedRows;
                }
                else
                {
                    excludeColumns = new List<string>();
                    IList<IColumnName>? xPrimaryKeyColumns = null;
                    IList<IColumnName>? yPrimaryKeyColumns = null;
                    // Only tables get automatic keys; other object kinds keep null sort columns
                    // here and are dropped by the filter unless a config supplies keys.
                    if (x is ITable xTable)
                    {
                        // Key columns come from the primary key first, otherwise from the first
                        // unique constraint; an empty result moves on to the unique-index search
                        // below.
                        xPrimaryKeyColumns = xTable.PrimaryKeyConstraint?.Columns ?? xTable.UniqueConstraints?.FirstOrDefault()?.Columns;

                        if (xPrimaryKeyColumns == null || xPrimaryKeyColumns.Count == 0)
                        {
                            // Example: a table with no primary key and no unique constraint but a
                            // unique index on (code) gets (code) as its sort key.
                            xPrimaryKeyColumns = SearchForIndexColumns(snapshotOfX, xTable);
                        }
                    }

                    if (y is ITable yTable)
                    {
                        yPrimaryKeyColumns = yTable.PrimaryKeyConstraint?.Columns ?? yTable.UniqueConstraints?.FirstOrDefault()?.Columns;

                        if (yPrimaryKeyColumns == null || yPrimaryKeyColumns.Count == 0)
                        {
                            yPrimaryKeyColumns = SearchForIndexColumns(snapshotOfY, yTable);
                        }
                    }

                    xSortColumns = xPrimaryKeyColumns?.Select(c => new ColumnName { SchemaName = c.SchemaName, Name = c.Name }).ToList();
                    ySortColumns = yPrimaryKeyColumns?.Select(c => new ColumnName { SchemaName = c.SchemaName, Name = c.Name }).ToList();
                }

                return new DataComparable
                {
                    Id = i,
                    XObject = x,
                    XSortColumns = xSortColumns,
                    YObject = y,
                    YSortColumns = ySortColumns,
                    SourceType = p.SourceType,
                    ExcludeColumns = excludeColumns,
                    IgnoreIdenticalRows = ignoreIdenticalRows,
                    IgnoreNewRows = ignoreNewRows,
                    IgnoreDifferentRows = ignoreDifferentRows,
                    IgnoreDeletedRows = ignoreDeletedRows,
                    XCsvFilePath = config?.XCsvFilePath,
                    YCsvFilePath = config?.YCsvFilePath,
                    XCsvDelimiter = config?.XCsvDelimiter ?? ",",
                    YCsvDelimiter = config?.YCsvDelimiter ?? ",",
                    XCsvHasHeader = config?.XCsvHasHeader ?? true,
                    YCsvHasHeader = config?.YCsvHasHeader ?? true
                };
            });

            // Keeps only comparables with at least one sort column on both sides, because rows
            // cannot be matched without a key; a null list compares as not greater than zero.
            // Order is by source type, then X schema, then X name.
            int newProjectConfigId = m_DraftDataCompareOptions.
                AddDraft((comparables.Where(d => d.YSortColumns?.Count > 0 && d.XSortColumns?.Count > 0)
                    .OrderBy(p => p.SourceType).ThenBy(p => p.XObject.SchemaName).ThenBy(p => p.XObject.Name)).ToList());

            return newProjectConfigId;
        }

        /// <summary>
        /// Finds a unique index on the table in the catalog snapshot and returns its columns, or an
        /// empty list when the table has no indexes or none of them is unique.
        /// </summary>
        private List<IColumnName> SearchForIndexColumns(PgCatalog snapshot, ITable table)
        {
            if (snapshot.PgIndexesByTable.ContainsKey(new Catalogs.Oid(table.Oid)))
            {
                // When several unique indexes exist, the first in the catalog's list for that
                // table wins.
                var uniqueIndex = snapshot.PgIndexesByTable[new Catalogs.Oid(table.Oid)].Where(pgi => pgi.IndIsUnique).FirstOrDefault();
                if (uniqueIndex != null)
                {
                    var index = DatabaseObjects.Postgres.IndexFactory.CreateIndex(snapshot, snapshot.PgClasses[uniqueIndex.IndexRelId]);
                    return new List<IColumnName>(index.Columns);
                }
            }
            return new List<IColumnName>();
        }

        /// <summary>
        /// Turns the stored JSON into a table-config map. Null, blank or malformed JSON all yield
        /// an empty case-insensitive map, while a parsed map uses Newtonsoft's default dictionary,
        /// so its keys match exactly.
        /// </summary>
        private static Dictionary<string, DataObjectTableConfig> DeserializeTableConfigs(string? serialized)
        {
            if (string.IsNullOrWhiteSpace(serialized))
                return new Dictionary<string, DataObjectTableConfig>(StringComparer.OrdinalIgnoreCase);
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
        /// Creates the tracking task before enqueueing so the job receives the task id; the
        /// Hangfire job id is written back afterwards, so the task links to its job.
        /// </summary>
        private string StartComparisonJob(int projectId, DataComparableOptions? dataComparableOptions)
        {
            var task = m_TaskService.CreateTask();
            task.ResourceType = ResourceType.DataComparison;

            // Hangfire serializes the method call and its arguments, including the options object,
            // and runs CreateComparison later on a worker.
            var jobId = Hangfire.BackgroundJob.Enqueue(() =>
                 CreateComparison(task.Id, projectId, dataComparableOptions)
            );

            m_TaskService.UpdateTaskJobId(task.Id, jobId);
            m_TaskService.AddProgressMessage(task.Id, "Data comparison started");
            return jobId;
        }

        /// <summary>
        /// Background body of a comparison run. It saves a result row first so child models and the
        /// task can reference its Id. It then drives the comparison creator with start, row and
        /// complete callbacks that share the current model, transaction and prepared command, and
        /// finally records duration and the final status.
        /// </summary>
        public async Task CreateComparison(int taskId, int projectId, DataComparableOptions? dataComparableOptions)
        {
            var stopwatch = Stopwatch.StartNew();
            m_SentryLogger.Log("Data comparison started");
            var task = m_TaskService.GetTaskById(taskId);
            // An options object with no draft and no selected comparables counts as "compare
            // everything", the same as no options.
            if (dataComparableOptions != null && dataComparableOptions.DraftId == 0 && dataComparableOptions.IncludedComparables.Count == 0)
            {
                dataComparableOptions = null;
            }
            // The overall status starts as Identical and is only replaced by the first
            // non-identical object status reported in the complete callback.
            DataComparisonResult newDataComparisonResult = new DataComparisonResult
            {
                CreatedAt = DateTime.UtcNow,
                DataProjectId = projectId,
                Status = "Identical",
                InProgress = true
            };

            m_Context.DataComparisons.Add(newDataComparisonResult);
            m_Context.SaveChanges();
            // Links the task to the result row, whose Id exists only after SaveChanges.
            task.ResourceId = newDataComparisonResult.Id;

            m_TaskService.AddProgressMessage(taskId, "Reading database catalogs");

            var project = FindProject(projectId);

            try
            {
                DataComparisonModel? newDataComparisonModel = null;

                // Row differences are written with raw ADO.NET commands on the context's own
                // connection instead of EF entities, one INSERT per reported row.
                var connection = m_Context.Database.GetDbConnection();
                connection.Open();

                System.Data.Common.DbCommand? command = null;
                System.Data.Common.DbTransaction? transaction = null;
                System.Data.Common.DbParameter? dataComparisonModelIdParameter = null;
                System.Data.Common.DbParameter? statusParameter = null;
                System.Data.Common.DbParameter? serializedComparisonParameter = null;

                // Per-object completion: it commits the row inserts for that object and saves the
                // final object status. Example: if objects finish Identical, Different, OnlyInX,
                // the overall result becomes Different and stays so. It must follow
                // startDataObjectComparsison for the same object, since it relies on the
                // transaction and model created there.
                Action<DataComparison> completeDataComparsison = dataObjectComparison =>
                {
                    transaction!.Commit();
                    newDataComparisonModel.Status = dataObjectComparison.DataDiffStatus.DisplayName;
                    if (newDataComparisonResult.Status == "Identical" && newDataComparisonModel.Status != "Identical")
                    {
                        newDataComparisonResult.Status = newDataComparisonModel.Status;
                    }
                    newDataComparisonModel.SerliazedDataComparison = JsonConvert.SerializeObject(dataObjectComparison, DataComparisonModel.SerializationSettings);
                    m_Context.SaveChanges();
                    // Clearing the model marks that no object is open until the next start
                    // callback.
                    newDataComparisonModel = null;
                };

                // Per-object start: it saves the object's model first to obtain its Id for the
                // difference rows, then opens a transaction and prepares one parameterised INSERT
                // that is reused for every row of this object.
                Action<DataComparison> startDataObjectComparsison = dataObjectComparison =>
                {
                    newDataComparisonModel = new DataComparisonModel
                    {
                        DataComparisonResultId = newDataComparisonResult.Id,
                        Name = dataObjectComparison.Name,
                        XSchema = dataObjectComparison.XObject?.SchemaName,
                        YSchema = dataObjectComparison.YObject?.SchemaName,
                        DifferenceObjectType = dataObjectComparison.ComparisonObjectType.DisplayName,
                        X = dataObjectComparison.XObject?.Oid,
                        Y = dataObjectComparison.YObject?.Oid,
                        Status = dataObjectComparison.DataDiffStatus.DisplayName,
                        SerliazedDataComparison = JsonConvert.SerializeObject(dataObjectComparison, DataComparisonModel.SerializationSettings)
                    };
                    m_Context.DataComparisonModels.Add(newDataComparisonModel);
                    m_Context.SaveChanges();

                    transaction = connection.BeginTransaction();

                    command = connection.CreateCommand();
                    command.CommandText = "INSERT INTO DataComparisonDifferenceModels (DataComparisonModelId, Status, SerializedComparison)  VALUES (@DataComparisonModelId, @Status, @SerializedComparison)";

                    dataComparisonModelIdParameter = command.CreateParameter();
                    dataComparisonModelIdParameter.ParameterName = "@DataComparisonModelId";

                    statusParameter = command.CreateParameter();
                    statusParameter.ParameterName = "@Status";

                    serializedComparisonParameter = command.CreateParameter();
                    serializedComparisonParameter.ParameterName = "@SerializedComparison";

                    command.Parameters.Add(dataComparisonModelIdParameter);
                    command.Parameters.Add(statusParameter);
                    command.Parameters.Add(serializedComparisonParameter);
                };

                var tableConfigs = DeserializeTableConfigs(project.SerializedTableConfigs);
                // Per-row callback: the ignore flags are looked up again from the project's stored
                // configs, not taken from the DataComparable, so a table without a config hides
                // identical rows and keeps everything else.
                Action<DataRowDifference, DataComparison> addDataRowDifference = (rowComparison, dataObjectComparison) =>
                {
                    string objectKey = $"{dataObjectComparison.XObject?.SchemaName}.{dataObjectComparison.XObject?.Name}";
                    tableConfigs.TryGetValue(objectKey, out var objConfig);
                    bool ignoreIdentical = objConfig?.IgnoreIdenticalRows ?? true;
                    bool ignoreNew = objConfig?.IgnoreNewRows ?? false;
                    bool ignoreDifferent = objConfig?.IgnoreDifferentRows ?? false;
                    bool ignoreDeleted = objConfig?.IgnoreDeletedRows ?? false;

                    // OnlyInY rows count as deleted and OnlyInX rows as new; any ignored status is
                    // skipped before touching the database.
                    if ((ignoreIdentical && rowComparison.DataDiffStatus == DataDiffStatus.Identical)
                        || (ignoreDeleted && rowComparison.DataDiffStatus == DataDiffStatus.OnlyInY)
                        || (ignoreNew && rowComparison.DataDiffStatus == DataDiffStatus.OnlyInX)
                        || (ignoreDifferent && rowComparison.DataDiffStatus == DataDiffStatus.Different))
                    {
                        return;
                    }

                    // Only the parameter values change between rows; the command, its text and the
                    // transaction are the ones set by the start callback.
                    dataComparisonModelIdParameter.Value = newDataComparisonModel.Id;
                    statusParameter.Value = rowComparison.DataDiffStatus.DisplayName;
                    serializedComparisonParameter.Value = JsonConvert.SerializeObject(rowComparison, DataComparisonDifferenceModel.SerializationSettings);
                    command.ExecuteNonQuery();
                };

                // Without options a fresh draft is built from the project. Otherwise the
                // referenced draft is filtered to the selected Ids, so a non-zero DraftId with an
                // empty selection compares nothing.
                List<DataComparable> comparables = dataComparableOptions == null ? m_DraftDataCompareOptions.GetDraft(DraftCompareDataOptions(projectId)) : m_DraftDataCompareOptions.GetDraft(dataComparableOptions.DraftId).Where(d => dataComparableOptions.IncludedComparables.Contains(d.Id)).ToList();

                // Connection strings are built from the stored connections plus the project's
                // database names; cancellation is polled through the task's status.
                m_DataComparisonCreator.CreateDataComparison(
                    comparables,
                    m_Context.ConnectionDetails.Find(project.XConnectionId).ToConnectionString(project.XDatabaseToCompare),
                    m_Context.ConnectionDetails.Find(project.YConnectionId).ToConnectionString(project.YDatabaseToCompare),
                    startDataObjectComparsison,
                    completeDataComparsison,
                    addDataRowDifference,
                    progress => m_TaskService.AddProgressMessage(taskId, progress),
                    () => task.TaskStatus == Models.TaskStatus.Cancelled);

                stopwatch.Stop();
                connection.Close();
                newDataComparisonResult.InProgress = false;
                newDataComparisonResult.Duration = stopwatch.ElapsedMilliseconds;
                // A cancelled run deletes its result row, so only finished or failed comparisons
                // remain listed.
                if (task.TaskStatus == Models.TaskStatus.Cancelled)
                {
                    newDataComparisonResult.Status = "Cancelled";
                    m_Context.DataComparisons.Remove(newDataComparisonResult);
                }
                m_Context.SaveChanges();
                // Keeps Cancelled when a cancel arrived during the run; otherwise the task
                // completes.
                task.TaskStatus = task.TaskStatus == Models.TaskStatus.Cancelled ? Models.TaskStatus.Cancelled : Models.TaskStatus.Complete;
                m_TaskService.AddProgressMessage(taskId, "Data Comparison Complete");
                 m_SentryLogger.Log("Data Comparison created");
            }
            catch (Exception ex)
            {
                m_SentryLogger.LogException(ex);
                m_Logger.LogError(ex, "Error while creating data comparison");
                newDataComparisonResult.InProgress = false;
                newDataComparisonResult.Status = "Failed";
                m_Context.SaveChanges();
                task.TaskStatus = Models.TaskStatus.Fail;
                task.ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Returns null when no project has the id.
        /// </summary>
        private DataProject? FindProject(int projectId)
        {
            return m_Context.DataProjects.Where(t => t.DataProjectId == projectId).FirstOrDefault();
        }

        [HttpPost]
        public IActionResult Post([FromBody] DataProject project)
        {
            // Creation needs a valid model, a body and an active licence; each failure answers
            // 400.
            if (!ModelState.IsValid || project == null || !m_LicenceService.GetLicenceInfo().LicenceActive)
            {
                return BadRequest();
            }

            // CreatedAt is set on the server, overriding any value from the client, and is what
            // LastExecuted falls back to before the first run.
            project.CreatedAt = DateTime.UtcNow;

            m_Context.DataProjects.Add(project);
            m_Context.SaveChanges();

            m_SentryLogger.Log("Data Project created");

            // The response body is the same payload shape as GET, and Location points at the
            // GetDataProject route.
            return CreatedAtRoute("GetDataProject", new { projectId = project.DataProjectId }, GetProjectPayload(project, m_Context));
        }

        [HttpPut("{dataProjectId}")]
        public IActionResult Put(int dataProjectId, [FromBody] DataProject project)
        {
            // The body's id must equal the route id, otherwise the request answers 400.
            if (!ModelState.IsValid || project == null || project.DataProjectId != dataProjectId || !m_LicenceService.GetLicenceInfo().LicenceActive)
            {
                return BadRequest();
            }

            var e = FindProject(dataProjectId);

            if (e == null)
            {
                return NotFound();
            }

            // Copies only the editable fields onto the tracked entity, so CreatedAt and the id are
            // kept from the stored row.
            e.XConnectionId = project.XConnectionId;
            e.YConnectionId = project.YConnectionId;
            e.Name = project.Name;
            e.XDatabaseToCompare = project.XDatabaseToCompare;
            e.XSchemaToCompare = project.XSchemaToCompare;
            e.YDatabaseToCompare = project.YDatabaseToCompare;
            e.YSchemaToCompare = project.YSchemaToCompare;
            e.SerializedTableConfigs = project.SerializedTableConfigs;

            m_Context.DataProjects.Update(e);
            m_Context.SaveChanges();

            m_SentryLogger.Log("Data Project edited");

            var jsonResult = Json(GetProjectPayload(e, m_Context));
            jsonResult.StatusCode = 200;
            return jsonResult;
        }

        [HttpDelete("{id}")]
        public IActionResult Delete(int id)
        {
            var project = FindProject(id);
            if (project == null)
            {
                return NotFound();
            }

            m_Context.DataProjects.Remove(project);
            m_Context.SaveChanges();

            m_SentryLogger.Log("Data Project deleted");

            return Ok();
        }

        [HttpPatch("{dataProjectId}/tableConfigs")]
        /// <summary>
        /// Update per-table data comparison configurations (key columns / ignore settings).
        /// Payload is a map keyed by schema.object.
        /// </summary>
        public IActionResult PatchTableConfigs(int dataProjectId, [FromBody] Dictionary<string, DataObjectTableConfig> configs)
        {
            // The whole config map is replaced, not merged, so tables missing from the payload
            // lose their settings and fall back to key detection.
            var project = FindProject(dataProjectId);
            if (project == null)
            {
                return NotFound();
            }

            project.SerializedTableConfigs = JsonConvert.SerializeObject(configs);
            m_Context.DataProjects.Update(project);
            m_Context.SaveChanges();
            return Ok();
        }

        [HttpPost("csv/columns")]
        /// <summary>
        /// Returns the columns (with their data types) in the supplied CSV file path.
        /// </summary>
        public IActionResult GetCsvColumns([FromBody] CsvColumnsRequest request)
        {
            try
            {
                // The delimiter defaults to a comma; the source is disposed when the try block
                // ends.
                using var source = new CsvDataSource(
                    request.FilePath,
                    request.Delimiter ?? ",",
                    request.HasHeader
                );
                var columns = source.GetColumns();
                return Json(columns.Select(c => new { c.Name, c.DataType }));
            }
            catch (Exception ex)
            {
                // Any error opening or reading the file becomes a 400 carrying the exception
                // message.
                return BadRequest(new { Message = ex.Message });
            }
        }
    }

}
