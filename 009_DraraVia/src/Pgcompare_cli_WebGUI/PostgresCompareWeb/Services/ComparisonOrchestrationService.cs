/*
 * Runs a schema comparison between two PostgreSQL sources as a background task and stores the
 * per-object results. Each entry point loads both sides in parallel, either from a live connection
 * through the injected snapshotter or from a dump file through PgDumpSnapshotter. It saves both
 * snapshots against an existing comparison result row and hands them to the comparison creator,
 * which calls back once for each compared object. Each callback inserts a ComparisonModels row
 * over a raw Sqlite connection, committing every ten rows. Progress, cancellation and the final
 * outcome go through the task object from the task service, and the pipeline entry point also
 * recomputes its pipeline run's status.
 */
using System.Data;
using System.Data.Common;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects.Postgres;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using DraraVia.Controllers;
using DraraVia.Dto;
using DraraVia.Models;
using Snapshotting;
using System.Text.Json;
using Utils;
using TaskStatus = DraraVia.Models.TaskStatus;

namespace DraraVia.Services;

/// <summary>
/// Both entry points expect the comparison result row to exist already: they look it up by id with
/// Find and dereference it with `!`, outside the try block.
/// </summary>
public class ComparisonOrchestrationService : IComparisonOrchestrationService
{
    private readonly IComparisonCreator m_ComparisonCreator;
    private readonly IDbContextCreator m_DbContextCreator;
    private readonly Microsoft.Extensions.Logging.ILogger<ComparisonOrchestrationService> m_Logger;
    private readonly ISentryLogger m_SentryLogger;
    private readonly ILicenceService m_LicenceService;
    /// <summary>
    /// Nullable, but FindSnapshot dereferences it with `!`, so any live-connection side needs a
    /// snapshotter here; dump-file sides never touch it.
    /// </summary>
    private readonly ISnapshotter? m_Snapshotter;
    private readonly ITaskService m_TaskService;

    public ComparisonOrchestrationService(
        IComparisonCreator comparisonCreator,
        IDbContextCreator dbContextCreator,
        ISnapshotter? snapshotter,
        ITaskService taskService,
        Microsoft.Extensions.Logging.ILogger<ComparisonOrchestrationService> logger,
        ISentryLogger sentryLogger,
        ILicenceService licenceService)
    {
        m_ComparisonCreator = comparisonCreator;
        m_DbContextCreator = dbContextCreator;
        m_Snapshotter = snapshotter;
        m_TaskService = taskService;
        m_Logger = logger;
        m_SentryLogger = sentryLogger;
        m_LicenceService = licenceService;
    }

    /// <summary>
    /// Project-driven comparison: the sources, schemas and options all come from the project row,
    /// with options narrowed by FreeTier.RestrictsOptions for the current licence.
    /// </summary>
    public async Task RunAsync(int taskId, int projectId, int comparisonResultId, int? xSnapshotId = null, int? deploymentId = null)
    {
        // Awaiting an already completed task does not yield, so everything below runs
        // synchronously on the caller's thread before the returned task completes.
        await Task.CompletedTask;

        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        // The cancel callbacks passed to the snapshotter and the comparison creator read
        // TaskStatus from this object, and the final status and error message are written back to
        // it.
        var task = m_TaskService.GetTaskById(taskId);

        using var context = m_DbContextCreator.Create();
        // A missing id gives null here, and the first member access then throws outside the try,
        // so the task is not marked Fail by the catch below.
        var comparisonResult = context.Comparisons.Find(comparisonResultId)!;
        m_SentryLogger.Log("Comparison started");

        m_TaskService.AddProgressMessage(taskId, "Reading database catalogs");

        // When this run follows a deployment, that deployment is linked to this comparison as its
        // re-comparison; an unknown deployment id is skipped silently.
        if (deploymentId.HasValue)
        {
            var deployment = context.Deployments.Find(deploymentId);
            if (deployment != null)
                deployment.ReComparisonAfterDeployId = comparisonResult.Id;
        }
        context.SaveChanges();

        // The project must exist; FirstOrDefault returns null otherwise and the `!` does not guard
        // against it.
        var project = context.Projects.Where(p => p.ProjectId == projectId).FirstOrDefault()!;

        // Use raw Sqlite connection for faster writes (same pattern as pipeline comparison)
        SqliteTransaction? transaction = null;
        // Declared outside the try so the catch block can close the connection if anything fails
        // after it opens.
        SqliteConnection? connection = null;

        // Each side uses its dump file when its source type is "file", otherwise a live snapshot.
        // Both tasks are created before either is waited on, so the X and Y sides load
        // concurrently.
        try
        {
            // Snapshot or load dump file
            var findXSnapshotTask = project.XSourceType == "file"
                ? FindDumpSnapshot(project.XFilePath!, progress => m_TaskService.AddProgressMessage(taskId, progress))
                : FindSnapshot(context,
                    project.XConnectionId,
                    project.GetSnapshotOptions(FreeTier.RestrictsOptions(m_LicenceService)),
                    project.XDatabaseToCompare,
                    project.XSchemaToCompare,
                    progress => m_TaskService.AddProgressMessage(taskId, progress),
                    () => task.TaskStatus == TaskStatus.Cancelled
                );

            var findYSnapshotTask = project.YSourceType == "file"
                ? FindDumpSnapshot(project.YFilePath!, progress => m_TaskService.AddProgressMessage(taskId, progress))
                : FindSnapshot(context,
                    project.YConnectionId,
                    project.GetSnapshotOptions(FreeTier.RestrictsOptions(m_LicenceService)),
                    project.YDatabaseToCompare,
                    project.YSchemaToCompare,
                    progress => m_TaskService.AddProgressMessage(taskId, progress),
                    () => task.TaskStatus == TaskStatus.Cancelled
                );

            // Blocks until both sides finish; a fault in either surfaces as an AggregateException,
            // which the catch below records as a Failed comparison.
            Task.WaitAll(findXSnapshotTask, findYSnapshotTask);

            // A cancel during snapshot loading deletes the comparison row and returns without
            // storing either snapshot.
            if (task.TaskStatus == TaskStatus.Cancelled)
            {
                context.Comparisons.Remove(comparisonResult);
                context.SaveChanges();
                m_TaskService.AddProgressMessage(taskId, "Cancelled");
                return;
            }

            m_TaskService.AddProgressMessage(taskId, "Saving snapshots");

            // Both tasks are complete after WaitAll, so Result returns at once instead of
            // blocking.
            var xSnapshot = findXSnapshotTask.Result;
            xSnapshot.ComparisonResultId = comparisonResult.Id;

            var ySnapshot = findYSnapshotTask.Result;
            ySnapshot.ComparisonResultId = comparisonResult.Id;

            context.Snapshots.Add(xSnapshot);
            context.Snapshots.Add(ySnapshot);
            // This SaveChanges gives the two snapshots their database Ids, which the next lines
            // copy onto the comparison result.
            context.SaveChanges();

            comparisonResult.XSnapshotId = xSnapshot.Id;
            comparisonResult.YSnapshotId = ySnapshot.Id;
            comparisonResult.SerializedDependencies = SerializeDependencies(xSnapshot, ySnapshot);
            comparisonResult.XDatabaseName = project.XDatabaseToCompare;
            comparisonResult.YDatabaseName = project.YDatabaseToCompare;
            comparisonResult.XSchemaName = project.XSchemaToCompare;
            comparisonResult.YSchemaName = project.YSchemaToCompare;
            // Single-schema only when both project schemas are non-empty; for example, X "public"
            // with Y empty gives false.
            comparisonResult.IsSingleSchemaComparison = !string.IsNullOrEmpty(project.XSchemaToCompare) && !string.IsNullOrEmpty(project.YSchemaToCompare);

            var comparisonOptions = project.GetComparisonOptions(FreeTier.RestrictsOptions(m_LicenceService));

            // The project stores a JSON object whose values are objects carrying a "pattern"
            // string; for example {"t":{"pattern":"tmp_%"}} becomes t → "tmp_%". An entry without
            // "pattern" maps to null, and a value that is not an object makes TryGetProperty
            // throw, which ends in the catch.
            var excludeNamePatterns = string.IsNullOrEmpty(project.ExcludeNamePatterns)
                ? new Dictionary<string, string>()
                : System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, System.Text.Json.JsonElement>>(project.ExcludeNamePatterns)!
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value.TryGetProperty("pattern", out var p) ? p.GetString()! : null!);

            // Snapshot of the settings in force for this run, stored as indented JSON on the
            // comparison result.
            comparisonResult.ComparisonOptions = JsonConvert.SerializeObject(new
            {
                project.IgnoreOwner,
                project.IgnoreTablespace,
                project.IgnorePrivileges,
                project.IgnoreColumnOrder,
                project.IgnoreWhitespaceWhenComparingFunctions,
                project.IgnoreCodeComments,
                project.IgnoreCase,
                project.IgnoreDefaults,
                project.IgnoreStatistics,
                project.IgnoreTablePartitions,
                project.ExcludeTablesLike,
                project.CompareTables,
                project.CompareViews,
                project.CompareMaterializedViews,
                project.CompareFunctions,
                project.CompareProcedures,
                project.CompareAggregates,
                project.CompareIndexes,
                project.CompareTriggers,
                project.CompareSequences,
                project.CompareSchemas,
                project.CompareEnums,
                project.CompareDomains,
                project.CompareCompositeTypes,
                project.CompareExtensions,
                project.CompareCollations,
                project.CompareRoles,
                project.CompareDatabases,
                project.CompareTablespaces,
                project.CompareAccessMethods,
                project.CompareCasts,
                project.CompareConversions,
                project.CompareEventTriggers,
                project.CompareForeignDataWrappers,
                project.CompareOperatorFamilies,
                project.CompareForeignServers,
                project.CompareTextSearchParsers,
                project.CompareTextSearchTemplates,
                project.CompareTextSearchDictionaries,
                project.CompareTextSearchConfigurations,
                project.CompareUserMappings,
                project.ComparePublications,
                project.CompareSubscriptions,
                project.CompareStatistics,
                project.ComparePolicies,
                project.CompareOperators,
                project.CompareForeignTables,
                project.CompareRanges,
                project.CompareSettings,
                ExcludeNamePatterns = excludeNamePatterns,
                project.PreDeployScript,
                project.PostDeployScript,
                project.PreDeployScriptSource,
                project.PostDeployScriptSource,
                project.PreDeployScriptPath,
                project.PostDeployScriptPath
            }, Formatting.Indented);
            // Pending EF changes are saved before the separate Sqlite connection opens and starts
            // its own write transaction.
            context.SaveChanges();

            // Open raw Sqlite connection for fast writes
            connection = new SqliteConnection(context.Database.GetDbConnection().ConnectionString);
            // A second connection built from the EF context's connection string, so the per-object
            // inserts run in their own transactions, separate from the context.
            connection.Open();
            var pragmaCommand = connection.CreateCommand();
            // busy_timeout lets each statement wait up to 30000 ms for a lock instead of failing
            // at once, and WAL journaling lets readers continue while this connection writes.
            pragmaCommand.CommandText = @"
    PRAGMA busy_timeout = 30000;
    PRAGMA journal_mode = 'wal';
    PRAGMA cache=shared;
    PRAGMA read_uncommitted = true;
";
            pragmaCommand.ExecuteNonQuery();
            transaction = connection.BeginTransaction();
            var transactionCounter = 0;
            // A new command is built after each new transaction, both here and in the batching
            // step of the callback below.
            var command = CreateCommand(connection);

            // Called once per compared object. The nine parameter indexes follow the order fixed
            // in CreateCommand. A side with no object gets NULL for its schema and Oid, and a
            // present object with a null schema gets an empty string. For example, an object that
            // exists only in Y stores NULL for XSchema and X.
            Action<Comparison.Comparison> saveModel = (Comparison.Comparison c) =>
            {
                var dto = new ComparisonDto(c);
                var status = c.Status();

                command.Parameters[0].Value = comparisonResult.Id;
                command.Parameters[1].Value = c.Name;
                command.Parameters[2].Value = c.XObject != null ? c.XObject.SchemaName ?? "" : (object)DBNull.Value;
                command.Parameters[3].Value = c.YObject != null ? c.YObject.SchemaName ?? "" : (object)DBNull.Value;
                command.Parameters[4].Value = c.ComparisonObjectType.DisplayName;
                command.Parameters[5].Value = c.XObject?.Oid ?? (object)DBNull.Value;
                command.Parameters[6].Value = c.YObject?.Oid ?? (object)DBNull.Value;
                command.Parameters[7].Value = status.DisplayName;
                command.Parameters[8].Value = JsonConvert.SerializeObject(dto, ComparisonModel.SerializationSettings);
                command.ExecuteNonQuery();
                // Batches commits by count: with 25 objects, commits happen after rows 10 and 20,
                // and the last 5 rows are committed by the final Commit after CreateComparison
                // returns.
                transactionCounter++;
                if (transactionCounter == 10)
                {
                    transactionCounter = 0;
                    transaction!.Commit();
                    transaction = connection.BeginTransaction();
                    command = CreateCommand(connection);
                }

                // Only moves a status that reads "Identical" to "Different", and any other
                // starting value is left unchanged. The change sits in memory until a later
                // SaveChanges on the context.
                if (comparisonResult.Status == "Identical" && status != DiffStatus.Identical)
                {
                    comparisonResult.Status = "Different";
                }
            };

            // Errors raised during the comparison are collected instead of stopping it. Only the
            // first is rethrown, and only after the rows written so far are committed.
            List<Exception> exceptions = new();
            Action<Exception> addExceptions = (Exception e) =>
            {
                exceptions.Add(e);
            };

            // Null project schemas are passed as empty strings. The querier gets the EF context
            // together with the project and result ids.
            m_ComparisonCreator.CreateComparison(
                xSnapshot,
                ySnapshot,
                project.XSchemaToCompare ?? string.Empty,
                project.YSchemaToCompare ?? string.Empty,
                comparisonOptions,
                saveModel,
                progress => m_TaskService.AddProgressMessage(taskId, progress),
                () => task.TaskStatus == TaskStatus.Cancelled,
                addExceptions,
                comparisonModelsQuerier: new ComparisonModelsQuerier(context, project.ProjectId, comparisonResult.Id)
            );

            m_TaskService.AddProgressMessage(taskId, "Finalizing comparison");
            // Commits the last partial batch of fewer than ten rows before the connection closes.
            transaction!.Commit();
            connection.Close();

            // Rows already committed remain in ComparisonModels even when this rethrow marks the
            // comparison Failed.
            if (exceptions.Count > 0)
            {
                throw exceptions.First();
            }

            stopwatch.Stop();

            comparisonResult.InProgress = false;
            comparisonResult.Duration = stopwatch.ElapsedMilliseconds;
            // A cancel noticed only after the comparison ran still deletes the result row, but the
            // inserted rows were already committed by the raw connection.
            if (task.TaskStatus == TaskStatus.Cancelled)
            {
                comparisonResult.Status = "Cancelled";
                context.Comparisons.Remove(comparisonResult);
            }

            context.SaveChanges();

            // Keeps a cancel set during the run; otherwise the task ends as Success.
            task.TaskStatus = task.TaskStatus == TaskStatus.Cancelled ? TaskStatus.Cancelled : TaskStatus.Success;
            m_TaskService.AddProgressMessage(taskId, "ComparisonComplete");
            m_SentryLogger.Log("Comparison created");
        }
        catch (Exception e)
        {
            // Any failure, including the rethrown first collected exception, marks both the result
            // and the task as failed, and the result's duration still counts up to this point.
            connection?.Close();
            stopwatch.Stop();
            m_SentryLogger.LogException(e);
            m_Logger.LogError(e, "Error while creating comparison");
            comparisonResult.InProgress = false;
            comparisonResult.Duration = stopwatch.ElapsedMilliseconds;
            comparisonResult.Status = "Failed";
            context.SaveChanges();

            task.TaskStatus = TaskStatus.Fail;
            task.ErrorMessage = "Comparison completed with error " + e.Message;
        }
    }

    /// <summary>
    /// Pipeline variant: the connections, schemas and options arrive as arguments instead of from a
    /// project. Every exit after the try starts, whether cancelled, successful or failed, refreshes
    /// the pipeline run's status.
    /// </summary>
    public async Task RunAdHocAsync(
        int taskId,
        int comparisonResultId,
        int xConnectionId, string? xDatabase, string? xSchema,
        int yConnectionId, string? yDatabase, string? ySchema,
        ComparisonOptions comparisonOptions,
        SnapshotOptions snapshotOptions,
        int pipelineRunId,
        int? deploymentId = null,
        string xSourceType = "live",
        string? xFilePath = null,
        string ySourceType = "live",
        string? yFilePath = null)
    {
        await Task.CompletedTask;

        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        var task = m_TaskService.GetTaskById(taskId);
        using var context = m_DbContextCreator.Create();
        var comparisonResult = context.Comparisons.Find(comparisonResultId)!;

        if (deploymentId.HasValue)
        {
            var deployment = context.Deployments.Find(deploymentId);
            if (deployment != null)
                deployment.ReComparisonAfterDeployId = comparisonResult.Id;
            // Here SaveChanges runs only when a deployment id was given.
            context.SaveChanges();
        }

        m_TaskService.AddProgressMessage(taskId, "Reading database catalogs");

        // Use raw Sqlite connection for faster writes
        SqliteTransaction? transaction = null;
        SqliteConnection? connection = null;

        try
        {
            var findXSnapshotTask = xSourceType == "file"
                ? FindDumpSnapshot(xFilePath!, progress => m_TaskService.AddProgressMessage(taskId, progress))
                : FindSnapshot(context,
                    xConnectionId, snapshotOptions, xDatabase, xSchema,
                    progress => m_TaskService.AddProgressMessage(taskId, progress),
                    () => task.TaskStatus == TaskStatus.Cancelled
                );

            var findYSnapshotTask = ySourceType == "file"
                ? FindDumpSnapshot(yFilePath!, progress => m_TaskService.AddProgressMessage(taskId, progress))
                : FindSnapshot(context,
                    yConnectionId, snapshotOptions, yDatabase, ySchema,
                    progress => m_TaskService.AddProgressMessage(taskId, progress),
                    () => task.TaskStatus == TaskStatus.Cancelled
                );

            Task.WaitAll(findXSnapshotTask, findYSnapshotTask);

            // Unlike the project variant, a cancel here also fills in the duration and status
            // before the row is removed, then refreshes the pipeline run.
            if (task.TaskStatus == TaskStatus.Cancelled)
            {
                stopwatch.Stop();
                comparisonResult.InProgress = false;
                comparisonResult.Duration = stopwatch.ElapsedMilliseconds;
                comparisonResult.Status = "Cancelled";
                context.Comparisons.Remove(comparisonResult);
                context.SaveChanges();
                m_TaskService.AddProgressMessage(taskId, "Cancelled");
                UpdatePipelineRunStatus(pipelineRunId);
                return;
            }

            m_TaskService.AddProgressMessage(taskId, "Saving snapshots");

            var xSnapshot = findXSnapshotTask.Result;
            xSnapshot.ComparisonResultId = comparisonResult.Id;

            var ySnapshot = findYSnapshotTask.Result;
            ySnapshot.ComparisonResultId = comparisonResult.Id;

            // A dump-file side records the file name (set by FindDumpSnapshot) as its database and
            // no schema, so a file on either side makes IsSingleSchemaComparison false.
            comparisonResult.XDatabaseName = xSourceType == "file" ? xSnapshot.DatabaseName : xDatabase;
            comparisonResult.YDatabaseName = ySourceType == "file" ? ySnapshot.DatabaseName : yDatabase;
            comparisonResult.XSchemaName = xSourceType == "file" ? null : xSchema;
            comparisonResult.YSchemaName = ySourceType == "file" ? null : ySchema;
            comparisonResult.IsSingleSchemaComparison = !string.IsNullOrEmpty(comparisonResult.XSchemaName) && !string.IsNullOrEmpty(comparisonResult.YSchemaName);

            context.Snapshots.Add(xSnapshot);
            context.Snapshots.Add(ySnapshot);
            context.SaveChanges();

            comparisonResult.XSnapshotId = xSnapshot.Id;
            comparisonResult.YSnapshotId = ySnapshot.Id;
            comparisonResult.SerializedDependencies = SerializeDependencies(xSnapshot, ySnapshot);
            context.SaveChanges();

            // Open raw Sqlite connection for fast writes
            connection = new SqliteConnection(context.Database.GetDbConnection().ConnectionString);
            connection.Open();
            var pragmaCommand = connection.CreateCommand();
            pragmaCommand.CommandText = @"
    PRAGMA busy_timeout = 30000;
    PRAGMA journal_mode = 'wal';
    PRAGMA cache=shared;
    PRAGMA read_uncommitted = true;
";
            pragmaCommand.ExecuteNonQuery();
            transaction = connection.BeginTransaction();
            var transactionCounter = 0;
            var command = CreateCommand(connection);

            Action<Comparison.Comparison> saveModel = (Comparison.Comparison c) =>
            {
                var dto = new ComparisonDto(c);
                var status = c.Status();

                command.Parameters[0].Value = comparisonResult.Id;
                command.Parameters[1].Value = c.Name;
                command.Parameters[2].Value = c.XObject != null ? c.XObject.SchemaName ?? "" : (object)DBNull.Value;
                command.Parameters[3].Value = c.YObject != null ? c.YObject.SchemaName ?? "" : (object)DBNull.Value;
                command.Parameters[4].Value = c.ComparisonObjectType.DisplayName;
                command.Parameters[5].Value = c.XObject?.Oid ?? (object)DBNull.Value;
                command.Parameters[6].Value = c.YObject?.Oid ?? (object)DBNull.Value;
                command.Parameters[7].Value = status.DisplayName;
                command.Parameters[8].Value = JsonConvert.SerializeObject(dto, ComparisonModel.SerializationSettings);
                command.ExecuteNonQuery();
                transactionCounter++;
                if (transactionCounter == 10)
                {
                    transactionCounter = 0;
                    transaction!.Commit();
                    transaction = connection.BeginTransaction();
                    command = CreateCommand(connection);
                }

                if (comparisonResult.Status == "Identical" && status != DiffStatus.Identical)
                {
                    comparisonResult.Status = "Different";
                }
            };

            List<Exception> exceptions = new();
            Action<Exception> addExceptions = (Exception e) =>
            {
                exceptions.Add(e);
            };

            // The schemas go through unchanged, possibly null, and the querier gets project id 0
            // with the comparison result id.
            m_ComparisonCreator.CreateComparison(
                xSnapshot,
                ySnapshot,
                xSchema,
                ySchema,
                comparisonOptions,
                saveModel,
                progress => m_TaskService.AddProgressMessage(taskId, progress),
                () => task.TaskStatus == TaskStatus.Cancelled,
                addExceptions,
                comparisonModelsQuerier: new ComparisonModelsQuerier(context, 0, comparisonResult.Id)
            );

            // Commits the final partial batch; unlike RunAsync, no "Finalizing comparison"
            // progress message is added first.
            transaction!.Commit();
            connection.Close();

            if (exceptions.Count > 0)
            {
                throw exceptions.First();
            }

            stopwatch.Stop();

            comparisonResult.InProgress = false;
            comparisonResult.Duration = stopwatch.ElapsedMilliseconds;
            if (task.TaskStatus == TaskStatus.Cancelled)
            {
                comparisonResult.Status = "Cancelled";
                context.Comparisons.Remove(comparisonResult);
            }

            context.SaveChanges();

            task.TaskStatus = task.TaskStatus == TaskStatus.Cancelled ? TaskStatus.Cancelled : TaskStatus.Success;
            m_TaskService.AddProgressMessage(taskId, "ComparisonComplete");

            // Refreshes the pipeline run's status only after this comparison's InProgress = false
            // is saved, so this run is not counted as still running.
            UpdatePipelineRunStatus(pipelineRunId);
        }
        catch (Exception e)
        {
            connection?.Close();
            stopwatch.Stop();
            m_Logger.LogError(e, "Error while creating pipeline comparison");
            comparisonResult.InProgress = false;
            comparisonResult.Duration = stopwatch.ElapsedMilliseconds;
            comparisonResult.Status = "Failed";
            context.SaveChanges();

            task.TaskStatus = TaskStatus.Fail;
            task.ErrorMessage = "Comparison completed with error " + e.Message;

            UpdatePipelineRunStatus(pipelineRunId);
        }
    }

    /// <summary>
    /// Works out a pipeline run's overall status from the comparisons linked to its steps, in a
    /// fresh context. It does nothing while any of them is in progress. Otherwise the order is
    /// Partial, then Error, then Different, then Identical. Errors are logged and swallowed so the
    /// caller's outcome stands.
    /// </summary>
    private void UpdatePipelineRunStatus(int pipelineRunId)
    {
        try
        {
            using var context = m_DbContextCreator.Create();
            var run = context.PipelineRuns.Find(pipelineRunId);
            if (run == null) return;

            // Joins the run's steps that have a comparison to their comparison rows; steps with no
            // ComparisonResultId are left out of the count.
            var steps = context.PipelineRunSteps
                .Where(s => s.PipelineRunId == pipelineRunId && s.ComparisonResultId != null)
                .Join(context.Comparisons, s => s.ComparisonResultId, c => c.Id, (s, c) => c)
                .ToList();

            // While another comparison of the same run is still in progress, the status is left as
            // it is.
            if (steps.Any(c => c.InProgress))
                return;

            var pipelineComparisonCount = context.Set<PipelineComparison>().Count(c => c.PipelineId == run.PipelineId);
            // The expected count is the number of PipelineComparison rows, or, when there are
            // none, the stage count minus one; for example 4 stages and no PipelineComparison rows
            // give 3.
            var totalComparisons = pipelineComparisonCount > 0 ? pipelineComparisonCount : context.Set<PipelineStage>().Count(s => s.PipelineId == run.PipelineId) - 1;

            // Fewer finished comparisons than expected, for example 2 of 3, gives Partial even if
            // one of them failed.
            if (steps.Count < totalComparisons)
            {
                run.Status = "Partial";
            }
            else if (steps.Any(c => c.Status == "Failed"))
            {
                run.Status = "Error";
            }
            else if (steps.Any(c => c.Status == "Different"))
            {
                run.Status = "Different";
            }
            else
            {
                run.Status = "Identical";
            }

            context.SaveChanges();
        }
        catch (Exception e)
        {
            m_Logger.LogError(e, "Error updating pipeline run status");
        }
    }


    /// <summary>
    /// Builds an unsaved, inactive snapshot from a live connection. The catalog is read on the
    /// thread pool, and awaiting it lets RunAsync start the other side at the same time. A null
    /// databaseName falls back to the connection's own database, and the snapshot is named
    /// "connection name/connection database".
    /// </summary>
    private async Task<Snapshot> FindSnapshot(
        PgCompareContext context,
        int connectionId,
        SnapshotOptions snapshotOptions,
        string? databaseName,
        string? schemaName,
        Action<string>? progressReporter,
        Func<bool>? shouldCancel)
    {
        // A null reporter becomes a no-op so the snapshotter always receives a callable delegate.
        progressReporter ??= s => { };
        var connectionDetails = context.ConnectionDetails.Find(connectionId);
        if (connectionDetails == null)
            throw new InvalidOperationException($"Connection not found (id={connectionId}). The connection may have been deleted — edit the project to select a new connection.");
        m_Logger.LogInformation("Starting to take snapshot " + DateTime.Now.ToLongTimeString());
        var catalog = Task.Run(() => m_Snapshotter!.TakeSnapshot(connectionDetails, snapshotOptions, databaseName, schemaName, progressReporter, shouldCancel));
        m_Logger.LogInformation("Finished snapshot " + DateTime.Now.ToLongTimeString());

        var snapshot = new Snapshot
        {
            Catalog = await catalog,
            ConnectionDetailsId = connectionId,
            DatabaseName = databaseName ?? connectionDetails.Database!,
            CreatedAt = DateTime.Now,
            Name = $"{connectionDetails.Name}/{connectionDetails.Database}",
            Active = false
        };
        return snapshot;
    }

    /// <summary>
    /// Parses a dump file on the thread pool into an unsaved, inactive snapshot. The parsed result
    /// goes into SchemaSource, not Catalog, and ConnectionDetailsId is 0. The file name alone, for
    /// example "prod.sql" from "dumps/prod.sql", serves as both the database name and the snapshot
    /// name.
    /// </summary>
    private Task<Snapshot> FindDumpSnapshot(
        string filePath,
        Action<string>? progressReporter)
    {
        return Task.Run(() =>
        {
            var snapshotter = new PgDumpSnapshotter();
            var schemaSource = snapshotter.TakeSnapshot(filePath, progressReporter);
            var fileName = System.IO.Path.GetFileName(filePath);
            return new Snapshot
            {
                SchemaSource = schemaSource,
                ConnectionDetailsId = 0,
                DatabaseName = fileName,
                CreatedAt = DateTime.Now,
                Name = fileName,
                Active = false
            };
        });
    }

    // The pg_depend rows of both catalogs (a file source has none), read by the change script.
    private static string SerializeDependencies(Snapshot x, Snapshot y)
    {
        // A null catalog counts as an empty list. Distinct uses PgDepend's own equality, so a row
        // present in both catalogs is kept once only if that type compares by value.
        return JsonConvert.SerializeObject((x.Catalog?.PgDepends ?? new List<Catalogs.PgDepend>())
            .Concat(y.Catalog?.PgDepends ?? new List<Catalogs.PgDepend>()).Distinct().ToList());
    }

    /// <summary>
    /// Builds the parameterised insert for ComparisonModels with all values unset; the saveModel
    /// callbacks fill them before each execute.
    /// </summary>
    private static DbCommand CreateCommand(DbConnection connection)
    {
        var command = connection.CreateCommand();
        command.CommandText = "INSERT INTO ComparisonModels(ComparisonResultId, Name, XSchema, YSchema, DifferenceObjectType, X, Y, Status, SerializedComparison)  VALUES (@ComparisonResultId, @Name, @XSchema, @YSchema, @DifferenceObjectType, @X, @Y, @Status, @SerializedComparison)";
        var ComparisonResultId = command.CreateParameter();
        ComparisonResultId.ParameterName = "@ComparisonResultId";
        var Name = command.CreateParameter();
        Name.ParameterName = "@Name";
        var XSchema = command.CreateParameter();
        XSchema.ParameterName = "@XSchema";
        var YSchema = command.CreateParameter();
        YSchema.ParameterName = "@YSchema";
        var DifferenceObjectType = command.CreateParameter();
        DifferenceObjectType.ParameterName = "@DifferenceObjectType";
        var X = command.CreateParameter();
        X.ParameterName = "@X";
        var Y = command.CreateParameter();
        Y.ParameterName = "@Y";
        var Status = command.CreateParameter();
        Status.ParameterName = "@Status";
        var SerializedComparison = command.CreateParameter();
        SerializedComparison.ParameterName = "@SerializedComparison";
        // The order added here fixes the parameter indexes 0 to 8 that saveModel writes to, so
        // reordering these breaks the inserted columns.
        command.Parameters.AddRange(new[] { ComparisonResultId, Name, XSchema, YSchema, DifferenceObjectType, X, Y, Status, SerializedComparison });
        return command;
    }
}
