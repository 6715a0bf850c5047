/*
 * Serves the project REST endpoints: listing, reading, creating, editing and deleting projects,
 * listing their comparisons and deployments, and starting comparisons. A compare request saves an
 * in-progress ComparisonResult row, registers a task, and enqueues CreateComparison as a Hangfire
 * background job; the client then polls that job id through the GetTask route. The job takes the
 * two snapshots in parallel and hands them to the comparison creator. It streams each reported
 * difference into the ComparisonModels table over its own SQLite connection, committing in batches
 * of ten. Sample projects skip the live work and copy ready-made comparisons out of sample.db
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Comparison.Comparers;
using DataScripting;
using DatabaseObjects.Postgres;
using Hangfire;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Utils;
using Comparison;
using Comparison.Comparers.Cluster;
using Newtonsoft.Json;
using DraraVia.Dto;
using DraraVia.Models;
using DraraVia.Services;
using WebApplication1;

namespace DraraVia.Controllers
{
    [Route("api/[controller]")]
    public class ProjectsController : Controller
    {

        /// <summary>
        /// All collaborators arrive through the constructor. m_Context serves the request handlers
        /// and the snapshot lookups. CreateComparison also builds a separate context through
        /// m_DbContextCreator and tracks its comparison row there.
        /// </summary>
        private readonly IComparisonCreator m_ComparisonCreator;
        private readonly PgCompareContext m_Context;
        private readonly IDbContextCreator m_DbContextCreator;
        private readonly ILicenceService m_LicenceService;
        private readonly ILogger<ProjectsController> m_Logger;
        private readonly ISentryLogger m_SentryLogger;
        private readonly ISnapshotter m_Snapshotter;
        private readonly ITaskService m_TaskService;

        public ProjectsController(PgCompareContext context, IComparisonCreator comparisonCreator, ISnapshotter snapshotter, ITaskService taskService, IDbContextCreator dbContextCreator, ILicenceService licenceService, ISharedProjectsService sharedProjectsService, ILogger<ProjectsController> logger, ISentryLogger sentryLogger)
        {
            m_Context = context;
            m_LicenceService = licenceService;
            SharedProjectsService = sharedProjectsService;
            m_ComparisonCreator = comparisonCreator;
            m_Snapshotter = snapshotter;
            m_DbContextCreator = dbContextCreator;
            m_Logger = logger;
            m_SentryLogger = sentryLogger;
            m_TaskService = taskService;
        }

        /// <summary>
        /// Used only by Put and Delete, and only for projects whose SharedProjectToken is not
        /// blank, so that the shared copy follows edits and removal.
        /// </summary>
        private ISharedProjectsService SharedProjectsService { get; }

        [HttpGet]
        public JsonResult Get()
        {

            // Projects are listed alphabetically by name. Nothing is filtered out, so sample
            // projects appear alongside real ones.
            var projects = m_Context.Projects.OrderBy(p => p.Name);

            // Each project's payload runs its own queries for the count, newest comparison,
            // average duration and both connection names. The list therefore costs several queries
            // per project.
            var response = Json(projects.Select(project => GetProjectPayload(project, m_Context)));
            response.StatusCode = 200;
            return response;
        }

        private static object GetProjectPayload(Project project, PgCompareContext context)
        {
            // Only finished comparisons are counted. The placeholder rows that StartComparisonJob
            // saves with InProgress true stay out of the count, date, status and average until
            // their job clears the flag. Ordering newest first makes First() the latest
            // comparison.
            var comparisons = context.Comparisons.Where(c =>
                    c.ProjectId == project.ProjectId && c.InProgress == false)
                .OrderByDescending(c => c.CreatedAt);

            // The count is taken once and reused below to guard every lookup that would fail on an
            // empty set.
            var comparisonCount = comparisons.Count();

            // With no finished comparisons the guards give ComparisonCount 0, LastComparisonDate
            // equal to the project's own CreatedAt, LastComparisonStatus null and
            // AverageComparisonDuration 0. The last guard matters because Average over an empty
            // sequence of non-nullable values throws. Dates use the "o" round-trip format. A
            // connection id with no matching ConnectionDetails row yields an empty name rather
            // than null.
            return new
            {
                project.Name,
                project.IsSample,
                project.ProjectId,
                project.SharedProjectToken,
                project.Description,
                SharedAt = project.SharedAt.ToString("o"),
                ComparisonCount = comparisonCount,
                LastComparisonDate = (comparisonCount > 0 ? comparisons.First().CreatedAt : project.CreatedAt).ToString("o"),
                LastComparisonStatus = comparisonCount > 0 ? comparisons.First().Status : null,
                AverageComparisonDuration = comparisonCount > 0 ? comparisons.Average(c => c.Duration) : 0,
                project.XConnectionId,
                project.XDatabaseToCompare,
                project.XSchemaToCompare,
                project.YConnectionId,
                project.YDatabaseToCompare,
                project.YSchemaToCompare,
                project.IgnoreWhitespaceWhenComparingFunctions,
                project.IgnoreTablePartitions,
                project.IgnoreColumnOrder,
                project.IgnoreCodeComments,
                project.IgnoreCase,
                project.IgnoreOwner,
                project.IgnoreTablespace,
                project.IgnorePrivileges,
                project.IgnoreDefaults,
                project.IgnoreStatistics,
                project.ExcludeTablesLike,
                project.ExcludeNamePatterns,
                project.CompareAccessMethods,
                project.CompareCasts,
                project.CompareCollations,
                project.CompareCompositeTypes,
                project.CompareConversions,
                project.CompareDatabases,
                project.CompareDomains,
                project.CompareEnums,
                project.CompareEventTriggers,
                project.CompareExtensions,
                project.CompareForeignDataWrappers,
                project.CompareForeignServers,
                project.CompareForeignTables,
                project.CompareFunctions,
                project.CompareIndexes,
                project.CompareMaterializedViews,
                project.CompareOperatorFamilies,
                project.CompareOperators,
                project.ComparePolicies,
                project.CompareProcedures,
                project.ComparePublications,
                project.CompareRoles,
                project.CompareSchemas,
                project.CompareSequences,
                project.CompareStatistics,
                project.CompareSubscriptions,
                project.CompareTables,
                project.CompareTablespaces,
                project.CompareTextSearchConfigurations,
                project.CompareTextSearchDictionaries,
                project.CompareTextSearchParsers,
                project.CompareTextSearchTemplates,
                project.CompareTriggers,
                project.CompareUserMappings,
                project.CompareViews,
                project.CompareAggregates,
                project.CompareRanges,
                project.CompareSettings,
                project.PreDeployScript,
                project.PostDeployScript,
                project.PreDeployScriptPath,
                project.PostDeployScriptPath,
                project.PreDeployScriptSource,
                project.PostDeployScriptSource,
                project.XSourceType,
                project.YSourceType,
                project.XFilePath,
                project.YFilePath,
                XConnectionName = context.ConnectionDetails.FirstOrDefault(c => c.Id == project.XConnectionId)?.Name ?? string.Empty,
                YConnectionName = context.ConnectionDetails.FirstOrDefault(c => c.Id == project.YConnectionId)?.Name ?? string.Empty,
            };
        }

        [HttpGet("{projectId}", Name = "GetProject")]
        public IActionResult Get(int projectId)
        {

            // FindProject returns null for an unknown id, which becomes a 404 here instead of an
            // exception inside GetProjectPayload.
            var project = FindProject(projectId);

            if (project == null)
            {
                return NotFound();
            }

            var response = Json(GetProjectPayload(project, m_Context));
            response.StatusCode = 200;
            return response;
        }

        [HttpGet("{projectId}/comparisons", Name = nameof(GetProjectComparisons))]
        public IActionResult GetProjectComparisons(int projectId)
        {

            // Reads through a freshly created context, keeps only rows with Active true and
            // returns them newest first. FromSqlRaw maps result columns by name, so this column
            // list has to keep matching the ComparisonResult mapping. This endpoint filters on
            // Active rather than InProgress, so in-progress comparisons can appear here with their
            // InProgress flag reported.
            var comparisons = m_DbContextCreator.Create().Comparisons.FromSqlRaw($@"SELECT Id, Active, CreatedAt, Status, InProgress, IsStarred, IsSingleSchemaComparison, ProjectId, XSnapshotId, YSnapshotId, XDatabaseName, YDatabaseName, XSchemaName, YSchemaName, Duration, SerializedDependencies, ComparisonOptions FROM Comparisons WHERE Active = true AND ProjectId = {projectId} ORDER BY CreatedAt DESC");

            var response = Json(comparisons.Select(c => GetComparisonObject(c)));
            response.StatusCode = 200;
            return response;
        }

        private static object GetComparisonObject(ComparisonResult c)
        {
            // Returns null for a null row rather than throwing, so the caller's Select needs no
            // guard of its own.
            if (c == null)
            {
                return null;
            }
            
            // CreatedAt is converted to the server's local time before it is formatted.
            // GetProjectPayload formats its dates without that conversion.
            return new
            {
                Id = c.Id,
                CreatedAt = c.CreatedAt.ToLocalTime().ToString("o"),
                c.Status,
                c.ProjectId,
                c.IsSingleSchemaComparison,
                XSnapshotId = c.XSnapshotId,
                XDatabaseName = c.XDatabaseName,
                XSchemaName = c.XSchemaName,
                YSnapshotId = c.YSnapshotId,
                YDatabaseName = c.YDatabaseName,
                YSchemaName = c.YSchemaName,
                c.InProgress,
                c.Duration,
                c.IsStarred
            };
        }

        [HttpGet("{projectId}/deployments", Name = nameof(GetProjectDeployments))]
        public IActionResult GetProjectDeployments(int projectId)
        {
            // Returns every deployment of the project, newest first, through a freshly created
            // context. There is no Active filter as in the comparison list, and columns are again
            // mapped by name onto Deployment.
            var deployments = m_DbContextCreator.Create().Deployments.FromSqlRaw($@"SELECT Id, ScriptText, DeploymentResult, ErrorMessage, TargetName, DatabaseName, NumChanges, CreatedAt, ProjectId, ComparisonBeforeDeployId, ReComparisonAfterDeployId, ConnectionDetailsId FROM Deployments WHERE ProjectId = {projectId} ORDER BY CreatedAt DESC");

            var response = Json(deployments.Select(d => GetDeploymentObject(d)));
            response.StatusCode = 200;
            return response;
        }

        private static object GetDeploymentObject(Deployment d)
        {
            
            // The outer object repeats Id and ProjectId beside a nested Payload. Inside it,
            // DeploymentResult is reduced to a boolean that is true only for
            // DeploymentStatus.Success, so every other status reads as false.
            return new
            {
                d.Id,
                d.ProjectId,
                Payload = new {
                    d.ScriptText,
                    DeploymentResult = d.DeploymentResult == DeploymentStatus.Success,
                    Id = d.Id,
                    d.ErrorMessage,
                    d.TargetName,
                    d.DatabaseName,
                    d.NumChanges,
                    CreatedAt = d.CreatedAt.ToLocalTime().ToString("o"),
                    d.ProjectId,
                    d.ComparisonBeforeDeployId,
                    d.ReComparisonAfterDeployId
                }
            };
        }

        [HttpGet("{projectId}/compare")]
        public IActionResult Compare(int projectId)
        {
            // An inactive licence still gets the default 200 status, with a body of LicenceActive
            // false. Clients therefore have to inspect the body rather than the status code.
            if (!m_LicenceService.GetLicenceInfo().LicenceActive)
            {
                return Json(new { LicenceActive = false });
            }
            var project = FindProject(projectId);
            // Sample projects never contact a database server. One stored sample comparison is
            // copied for the project instead.
            if (project.IsSample)
            {
                var comparisonResult = AddSampleComparison(project);
                var task = m_TaskService.CreateTask();
                // No background job runs for a sample, so a random GUID stands in as the job id.
                // Registering it on the task lets the GetTask route find it. The task is then
                // marked Success with its resource pointing at the copied comparison.
                var jobId = Guid.NewGuid().ToString();
                m_TaskService.UpdateTaskJobId(task.Id, jobId);
                task.ResourceType = ResourceType.Comparison;
                task.TaskStatus = Models.TaskStatus.Success;
                task.ResourceId = comparisonResult.Id;
                // Answers 202 with a location built from the GetTask route, carrying the job id
                // the client should poll.
                return new AcceptedAtRouteResult("GetTask", new { TaskId = jobId }, new { });
            }

            var jobId2 = StartComparisonJob(projectId);
            return new AcceptedAtRouteResult("GetTask", new { TaskId = jobId2 }, new { });
        }
        
        [HttpGet("{projectId}/compare/{snapshotId}")]
        public IActionResult Compare(int projectId, int snapshotId)
        {
            if (!m_LicenceService.GetLicenceInfo().LicenceActive)
            {
                return Json(new { LicenceActive = false });
            }

            // The second route value is handed on as a deployment id: StartReComparisonJob looks
            // it up in Deployments, not in snapshots.
            var jobId = StartReComparisonJob(projectId, snapshotId);
            return new AcceptedAtRouteResult("GetTask", new { TaskId = jobId }, new { });
        }

        private string StartReComparisonJob(int projectId, int deploymentId)
        {
            // The task exists before the comparison row, so the "Comparison started" message is
            // recorded even before the row is saved.
            var task = m_TaskService.CreateTask();
            task.ResourceType = ResourceType.Comparison;
            m_TaskService.AddProgressMessage(task.Id, "Comparison started");
            // Placeholder row: Status begins as "Identical" and the job changes it to "Different"
            // at the first non-identical difference. InProgress true keeps it out of the project
            // summary until the job finishes. It is saved at once so it has an Id for the task and
            // the job to reference.
            var comparisonResult = new ComparisonResult
            {
                CreatedAt = DateTime.UtcNow,
                ProjectId = projectId,
                Status = "Identical",
                InProgress = true
            };
            m_Context.Comparisons.Add(comparisonResult);
            m_Context.SaveChanges();
            task.ResourceId = comparisonResult.Id;
            // Include loads the deployment's ComparisonBeforeDeploy in the same query, so that
            // comparison's XSnapshotId can be read and forwarded to the job.
            var deployment = m_Context.Deployments.Where(d => d.Id == deploymentId).Include("ComparisonBeforeDeploy").FirstOrDefault();
            int? snapshotId = deployment.ComparisonBeforeDeploy.XSnapshotId;
            
            // Hangfire evaluates these arguments now and stores them with the job, then later
            // calls CreateComparison on a controller instance of its own. That is why the job
            // receives plain ids and re-reads its entities rather than sharing objects with this
            // request.
            var jobId = BackgroundJob.Enqueue(() =>
                CreateComparison(task.Id, projectId, comparisonResult.Id, snapshotId, deploymentId));
            
            // Storing the job id on the task is what lets clients find the task through the
            // GetTask route.
            m_TaskService.UpdateTaskJobId(task.Id, jobId);
            return jobId;
        }

        private string StartComparisonJob(int projectId)
        {
            // Same preparation as StartReComparisonJob, without a deployment. Both optional job
            // arguments are passed as null, so no deployment is linked to the result.
            var task = m_TaskService.CreateTask();
            task.ResourceType = ResourceType.Comparison;
            m_TaskService.AddProgressMessage(task.Id, "Comparison started");
            var comparisonResult = new ComparisonResult
            {
                CreatedAt = DateTime.UtcNow,
                ProjectId = projectId,
                Status = "Identical",
                InProgress = true
            };
            m_Context.Comparisons.Add(comparisonResult);
            m_Context.SaveChanges();
            task.ResourceId = comparisonResult.Id;

            // Arguments are captured at enqueue time. comparisonResult.Id is already set because
            // SaveChanges ran above.
            var jobId = BackgroundJob.Enqueue(() =>
                CreateComparison(task.Id, projectId, comparisonResult.Id, null, null));
            m_TaskService.UpdateTaskJobId(task.Id, jobId);
            return jobId;
        }

        /// <summary>
        /// Builds the parameterised insert for one difference row. The nine parameters are created
        /// unvalued. HandleDifference fills them by position on every call, so their order here
        /// must match the indexes it uses.
        /// </summary>
        private DbCommand CreateCommand(DbConnection connection)
        {
            var command = connection.CreateCommand();
                        
            command.CommandText =
                "INSERT INTO ComparisonModels(ComparisonResultId, Name, XSchema, YSchema, DifferenceObjectType, X, Y, Status, SerializedComparison) " +
                " VALUES (@ComparisonResultId, @Name, @XSchema, @YSchema, @DifferenceObjectType, @X, @Y, @Status, @SerializedComparison)";
            var p0 = command.CreateParameter();
            p0.ParameterName = "@ComparisonResultId";
            var p1 = command.CreateParameter();
            p1.ParameterName = "@Name";
            var p2 = command.CreateParameter();
            p2.ParameterName = "@XSchema";
            var p3 = command.CreateParameter();
            p3.ParameterName = "@YSchema";
            var p4 = command.CreateParameter();
            p4.ParameterName = "@DifferenceObjectType";
            var p5 = command.CreateParameter();
            p5.ParameterName = "@X";
            var p6 = command.CreateParameter();
            p6.ParameterName = "@Y";
            var p7 = command.CreateParameter();
            p7.ParameterName = "@Status";
            var p8 = command.CreateParameter();
            p8.ParameterName = "@SerializedComparison";

            // AddRange fixes the indexes: 0 is ComparisonResultId, 1 is Name, and so on up to 8
            // for SerializedComparison.
            command.Parameters.AddRange(new[]
            {
                p0,p1,p2,p3,p4,p5,p6,p7,p8
            });
            return command;
        }

        /// <summary>
        /// Body of the background job. It links any deployment, takes both snapshots, records the
        /// options, streams every difference into ComparisonModels, and finally sets InProgress,
        /// Duration and Status on the placeholder row. Failures are caught, logged and stored as a
        /// "Failed" status rather than rethrown, so the job itself completes either way.
        /// </summary>
        public async Task CreateComparison(int taskId, int projectId, int comparisonResultId, int? xSnapshotId = null, int? deploymentId = null)
        {

            // The stopwatch covers the whole job, snapshots included. Its milliseconds become
            // Duration on every path that updates the row.
            var sw = System.Diagnostics.Stopwatch.StartNew();

            var task = m_TaskService.GetTaskById(taskId);
            // A separate context owns the comparison row, so all later changes to comparisonResult
            // are saved through this context, not through m_Context.
            var context = m_DbContextCreator.Create();
            var comparisonResult = context.Comparisons.Find(comparisonResultId);
            m_SentryLogger.Log("Comparison started");

            m_TaskService.AddProgressMessage(taskId, "Reading database catalogs");

            // For a re-comparison, the deployment is pointed at this new comparison as its
            // after-deploy result. The SaveChanges below persists that link before any snapshot
            // work begins.
            if (deploymentId != null)
            {

                var deployment = context.Deployments.Find(deploymentId);
                deployment.ReComparisonAfterDeployId = comparisonResult.Id;
            }
            context.SaveChanges();
            // The project is read through m_Context, not the local context created above.
            var project = FindProject(projectId);


            // Declared outside the try so the catch block can close a connection that was opened
            // before the failure.
            SqliteTransaction transaction = null;
            SqliteConnection connection = null;

            try
            {
                // A source type of exactly "file" reads a dump file. Any other value takes a live
                // snapshot through the stored connection. Both routes report progress to the task.
                // Only the live route also gets a cancel check, which reads the task's status.
                var snapshotSourceTask = project.XSourceType == "file"
                    ? FindDumpSnapshot(project.XFilePath, progress => m_TaskService.AddProgressMessage(taskId, progress))
                    : FindSnapshot(project.XConnectionId, project.GetSnapshotOptions(), project.XDatabaseToCompare,
                        project.XSchemaToCompare,
                        progress => m_TaskService.AddProgressMessage(taskId, progress), () => task.TaskStatus == Models.TaskStatus.Cancelled);
                var snapshotTargetTask = project.YSourceType == "file"
                    ? FindDumpSnapshot(project.YFilePath, progress => m_TaskService.AddProgressMessage(taskId, progress))
                    : FindSnapshot(project.YConnectionId, project.GetSnapshotOptions(), project.YDatabaseToCompare,
                        project.YSchemaToCompare,
                        progress => m_TaskService.AddProgressMessage(taskId,  progress), () => task.TaskStatus == Models.TaskStatus.Cancelled);

                // Both snapshots run concurrently and this call blocks until both finish. If
                // either throws, WaitAll raises an AggregateException, which the catch below
                // records as a failed comparison.
                Task.WaitAll(snapshotSourceTask, snapshotTargetTask);

                // A cancellation seen after the snapshots ends the job here, before any difference
                // rows are written.
                if (task.TaskStatus == Models.TaskStatus.Cancelled)
                {
                    m_TaskService.AddProgressMessage(taskId, "Cancelled");
                    return;
                }

                m_TaskService.AddProgressMessage(taskId, "Saving snapshots");
                var snapshotSource = snapshotSourceTask.Result;
                snapshotSource.ComparisonResultId = comparisonResult.Id;
                var snapshotTarget = snapshotTargetTask.Result;
                snapshotTarget.ComparisonResultId = comparisonResult.Id;

                comparisonResult.XSnapshotId = snapshotSourceTask.Result.Id;
                comparisonResult.YSnapshotId = snapshotTargetTask.Result.Id;

                comparisonResult.XDatabaseName = project.XDatabaseToCompare;
                comparisonResult.YDatabaseName = project.YDatabaseToCompare;
                comparisonResult.XSchemaName = project.XSchemaToCompare;
                comparisonResult.YSchemaName = project.YSchemaToCompare;
                
                // True only when both schema names are non-empty. For example, X "public" with Y
                // "" gives false.
                comparisonResult.IsSingleSchemaComparison = !string.IsNullOrEmpty(project.XSchemaToCompare) && !string.IsNullOrEmpty(project.YSchemaToCompare);
                var options = project.GetComparisonOptions();

                // ExcludeNamePatterns is a JSON object whose values are objects carrying a
                // "pattern" string. For example, {"a":{"pattern":"tmp_%"}} becomes a → "tmp_%",
                // and a value without "pattern" maps to null. A value that is not an object makes
                // TryGetProperty throw, which ends in the catch as a failed comparison.
                var excludeNamePatterns = string.IsNullOrEmpty(project.ExcludeNamePatterns)
                    ? new Dictionary<string, string>()
                    : System.Text.Json.JsonSerializer
                        .Deserialize<Dictionary<string, System.Text.Json.JsonElement>>(project.ExcludeNamePatterns)
                        .ToDictionary(kvp => kvp.Key,
                            kvp => kvp.Value.TryGetProperty("pattern", out var p) ? p.GetString() : null);
                
                // Freezes the settings used for this run into the result row as indented JSON, so
                // later edits to the project do not change what this comparison records.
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

                // Saves the snapshot ids, names and options before the raw connection opens, so
                // that metadata is stored even if the difference inserts fail.
                context.SaveChanges();
                
                // A second, raw connection on the same database as m_Context writes the difference
                // rows directly, without going through entity tracking.
                connection = new SqliteConnection(m_Context.Database.GetDbConnection().ConnectionString);

                connection.Open();
                var pragma = connection.CreateCommand();
                // busy_timeout 30000 makes a locked write wait up to 30 seconds instead of failing
                // at once. The WAL journal lets readers of the same file keep going while this
                // writer holds its batch open.
                pragma.CommandText = @"
    PRAGMA busy_timeout = 30000;
    PRAGMA journal_mode = 'wal';
    PRAGMA cache=shared;
    PRAGMA read_uncommitted = true;
";

                pragma.ExecuteNonQuery();

                // Opens the first batch. Each later batch is started inside HandleDifference after
                // a commit.
                transaction = connection.BeginTransaction();
                var transactionCounter = 0;
                var command = CreateCommand(connection);

                // Called by the comparison creator once per compared object. It captures command,
                // transaction and transactionCounter from this method and replaces them as batches
                // rotate.
                void HandleDifference(Comparison.Comparison c)
                {
                    
                    // The DTO is serialised into SerializedComparison. The remaining columns hold
                    // flat values that can be queried without deserialising it.
                    var model = new ComparisonDto(c);

                    var diffStatus = c.Status();

                    command.Parameters[0].Value = comparisonResult.Id;
                    command.Parameters[1].Value = c.Name;
                    // DBNull marks a side where the object is absent. An object that exists with a
                    // null schema name gets an empty string instead, so the two cases stay
                    // distinct in the row.
                    command.Parameters[2].Value = c.XObject != null ? (object) (c.XObject.SchemaName ?? string.Empty) : DBNull.Value;
                    command.Parameters[3].Value = c.YObject != null ? (object) (c.YObject.SchemaName ?? string.Empty) : DBNull.Value;
                    command.Parameters[4].Value = c.ComparisonObjectType.DisplayName;
                    // The boxing cast makes the null-coalescing work: an absent object stores
                    // DBNull, otherwise its Oid is stored.
                    command.Parameters[5].Value = (object) c.XObject?.Oid ?? DBNull.Value;
                    command.Parameters[6].Value = (object) c.YObject?.Oid ?? DBNull.Value;
                    command.Parameters[7].Value = diffStatus.DisplayName;
                    command.Parameters[8].Value = JsonConvert.SerializeObject(model, ComparisonModel.SerializationSettings);
                    command.ExecuteNonQuery();
                    
                    // Every tenth insert commits and starts a new transaction with a freshly built
                    // command. For example, with 23 differences, commits happen after rows 10 and
                    // 20, and rows 21 to 23 are committed after the comparison ends.
                    if(++transactionCounter == 10)
                    {
                        transactionCounter = 0;
                        transaction.Commit();
                        transaction = connection.BeginTransaction();
                        command = CreateCommand(connection);
                    }
                    // The status only ever moves one way, from "Identical" to "Different". Once
                    // changed, later differences leave it alone.
                    if (comparisonResult.Status == "Identical" && diffStatus != DiffStatus.Identical)
                    {
                        comparisonResult.Status = "Different";
                    }
                }

                // Errors reported by the comparison creator are collected rather than thrown, so
                // processing carries on and the rows already written survive.
                var exceptions = new List<Exception>();
             
                // The creator receives both snapshots, the schema filters, the options and the
                // callbacks for each difference, progress, cancellation and errors. A
                // ComparisonModelsQuerier over m_Context is also passed, scoped to this project
                // and comparison result.
                m_ComparisonCreator.CreateComparison(
                    snapshotSource, snapshotTarget,
                    project.XSchemaToCompare, project.YSchemaToCompare,
                    options,
                    HandleDifference,
                    progress => m_TaskService.AddProgressMessage(taskId,  progress),
                    () => task.TaskStatus == Models.TaskStatus.Cancelled,
                    e => exceptions.Add(e),
                    new ComparisonModelsQuerier(m_Context, project.ProjectId, comparisonResult.Id));

                // Commits the final partial batch before any collected error is raised, so all
                // rows written so far are kept.
                transaction.Commit();
                connection.Close();
                
                // Only the first collected exception is rethrown, and the catch block turns it
                // into a "Failed" status and task error.
                if (exceptions.Count > 0)
                {
                    throw exceptions.First();
                }
                
                sw.Stop();

                comparisonResult.InProgress = false;
                comparisonResult.Duration = sw.ElapsedMilliseconds;
                
                // A cancelled comparison is removed from the context rather than kept, so the
                // "Cancelled" status set here is not what remains afterwards.
                if (task.TaskStatus == Models.TaskStatus.Cancelled)
                {
                    comparisonResult.Status = "Cancelled";
                    context.Comparisons.Remove(comparisonResult);
                }
                context.SaveChanges();
                
                // The task ends as Success unless a cancellation was observed, in which case it
                // stays Cancelled.
                task.TaskStatus = task.TaskStatus == Models.TaskStatus.Cancelled
                    ? Models.TaskStatus.Cancelled
                    : Models.TaskStatus.Success;
                m_TaskService.AddProgressMessage(taskId, "ComparisonComplete");
                m_SentryLogger.Log("Comparison created");
            }
            catch (Exception e)
            {
                // The connection stays null if the failure happened before it was created, for
                // example during the snapshots.
                if (connection != null)
                {
                    connection.Close();
                }
                sw.Stop();
                m_SentryLogger.LogException(e);
                m_Logger.LogError(e, "Error while creating comparison");
                // The row leaves the in-progress state, so it now counts in the project summary
                // with status "Failed" and the time spent so far.
                comparisonResult.InProgress = false;
                comparisonResult.Duration = sw.ElapsedMilliseconds;
                comparisonResult.Status = "Failed";
                context.SaveChanges();
                task.TaskStatus = Models.TaskStatus.Fail;
                // The exception message is appended to a fixed prefix and shown to whoever polls
                // the task.
                task.ErrorMessage = "Comparison completed with error " + e.Message;
                
                return;
            }
        }

        /// <summary>
        /// Builds a snapshot of a live database for one side of a comparison. The catalog is read
        /// by the snapshotter on a thread-pool thread and combined with the connection's name and
        /// database.
        /// </summary>
        private async Task<Snapshot> FindSnapshot(int connectionId, SnapshotOptions snapshotOptions, string databaseName, string schemaName, Action<string> progressReporter, Func<bool> shouldCancel)
        {
            // Falls back to a no-op reporter so the snapshotter can always call progressReporter.
            progressReporter ??= s => {};
            var connectionDetails = m_Context.ConnectionDetails.Find(connectionId);

            m_Logger.LogInformation($"Starting to take snapshot {DateTime.Now.ToLongTimeString()}");
            // The catalog is read on a thread-pool thread, with the snapshotter reporting progress
            // and polling shouldCancel.
            var catalogTask = Task.Run(()=> m_Snapshotter.TakeSnapshot(connectionDetails, snapshotOptions, databaseName, schemaName, progressReporter, shouldCancel));
            m_Logger.LogInformation($"Finished snapshot {DateTime.Now.ToLongTimeString()}");
            // A null databaseName falls back to the connection's default database. The name has
            // the form "connection/database", and the snapshot is created inactive.
            var snapshot = new Snapshot
            {
                Catalog = await catalogTask,
                ConnectionDetailsId = connectionId,
                DatabaseName = databaseName ?? connectionDetails.Database,
                CreatedAt = DateTime.Now,
                Name = $"{connectionDetails.Name}/{connectionDetails.Database}",
                Active = false
            };
            m_Logger.LogInformation($"Starting to save snapshot {DateTime.Now.ToLongTimeString()}");
            
            return snapshot;
        }
        
        /// <summary>
        /// Builds a snapshot from a dump file on a thread-pool thread. There is no cancel check on
        /// this route.
        /// </summary>
        private Task<Snapshot> FindDumpSnapshot(string filePath, Action<string> progressReporter)
        {
            return Task.Run(() =>
            {
                var snap = new PgDumpSnapshotter();
                var source = snap.TakeSnapshot(filePath, progressReporter);
                var fileName = System.IO.Path.GetFileName(filePath);
                // The file name alone serves as both Name and DatabaseName. ConnectionDetailsId 0
                // marks the absence of a stored connection, and the parsed dump is stored as
                // SchemaSource rather than Catalog.
                return new Snapshot
                {
                    SchemaSource = source,
                    ConnectionDetailsId = 0,
                    DatabaseName = fileName,
                    CreatedAt = System.DateTime.Now,
                    Name = fileName,
                    Active = false
                };
            });
        }

        private Project FindProject(int projectId)
        {
            //Find the model that matches the provided projectId
            var project = m_Context.Projects.Where(t => t.ProjectId == projectId).FirstOrDefault();
            // Returns null when no project has the id. Get and Put turn that into a 404.
            return project;
        }

        [HttpPost]
        public IActionResult Post([FromBody] Project project)
        {

            // A missing body, an invalid model or an inactive licence all produce the same 400,
            // with nothing saved.
            if (!ModelState.IsValid || project == null || !m_LicenceService.GetLicenceInfo().LicenceActive)
            {
                return BadRequest();
            }

            // The creation time is set on the server in UTC, replacing any value the client sent.
            project.CreatedAt = DateTime.UtcNow;
            m_Context.Projects.Add(project);
            m_Context.SaveChanges();

            m_SentryLogger.Log("Project created");
            
            // Answers 201 with a location built from the GetProject route, carrying the payload of
            // the newly saved project.
            return CreatedAtRoute("GetProject", new {projectId = project.ProjectId}, GetProjectPayload(project, m_Context));
        }
        
        [HttpPost("sample")]
        public IActionResult CreateSampleProject()
        {
            if (!ModelState.IsValid || !m_LicenceService.GetLicenceInfo().LicenceActive)
            {
                return BadRequest();
            }
            
            // Two connection rows are created for the sample, both pointing at the same local
            // database. Saving them first assigns the Ids the project refers to.
            var con1 = new ConnectionDetails
            {
                Name = "test environment",
                Database = "pagila",
                Host = "localhost",
                Port = "5432",
                Username = "postgres"
            };
            var con2 = new ConnectionDetails
            {
                Name = "staging environment",
                Database = "pagila",
                Host = "localhost",
                Port = "5432",
                Username = "postgres"
            };
            m_Context.ConnectionDetails.Add(con1);
            m_Context.ConnectionDetails.Add(con2);  
            m_Context.SaveChanges();

            var project = new Project
            {
                Description = "A sample project for you to explore. Everything is safe to experiment with.",
                Name = "Pagila Sample Project",
                CreatedAt = DateTime.UtcNow,
                XConnectionId = con1.Id,
                YConnectionId = con2.Id,
                XDatabaseToCompare = "pagila",
                YDatabaseToCompare = "pagila",
                IsSample = true
            };
            m_Context.Projects.Add(project);
            m_Context.SaveChanges();
            
            m_SentryLogger.Log("Sample project created");

            // sample.db is a relative path, so it is resolved against the process's working
            // directory.
            using(var sampleConnection = new SqliteConnection("Data Source = sample.db"))
            {
                sampleConnection.Open();

                // Maps each comparison id in sample.db, which the reader returns as a long, to the
                // id its copy receives in this application's database.
                var comparisonMap = new Dictionary<long,int>();
                // This transaction wraps only reads from sample.db. The copies are written through
                // m_Context.
                var transaction = sampleConnection.BeginTransaction();
                using (var sampleCommand = sampleConnection.CreateCommand())
                {
                    sampleCommand.CommandText =
                        "SELECT * FROM \"Comparisons\"";

                    using (var reader = sampleCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var comparison = new ComparisonResult
                            {
                                ProjectId = project.ProjectId,
                                XDatabaseName = "pagila",
                                YDatabaseName = "pagila",
                                CreatedAt = DateTime.UtcNow,
                                Duration = (long) reader["Duration"],
                                Status = (string) reader["Status"]
                            };
                            m_Context.Comparisons.Add(comparison);
                            // Saving after each row gives the copy its generated Id, which the
                            // mapping below needs.
                            m_Context.SaveChanges();

                            comparisonMap[(long) reader["Id"]] = comparison.Id;
                        }
                    }
                    
                    sampleCommand.CommandText =
                        "SELECT * FROM \"ComparisonModels\"";
                    
                    using (var reader = sampleCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var model = new ComparisonModel
                            {
                                ComparisonResultId = comparisonMap[(long) reader["ComparisonResultId"]],
                                Status = Convert.ToString(reader["Status"]),
                                Name = Convert.ToString(reader["Name"]),
                                XSchema = reader["XSchema"] is DBNull ? string.Empty : Convert.ToString(reader["XSchema"]),
                                YSchema = reader["YSchema"] is DBNull ? string.Empty : Convert.ToString(reader["YSchema"]),
                                DifferenceObjectType = Convert.ToString(reader["DifferenceObjectType"]),
                                X = reader["X"] is DBNull ? default(uint?) : Convert.ToUInt32(reader["X"]),
                                Y = reader["Y"] is DBNull ? default(uint?) : Convert.ToUInt32(reader["Y"]),
                                SerializedComparison = Convert.ToString(reader["SerializedComparison"])
                            };

                            // Models accumulate in the context and are written in one SaveChanges
                            // after the reader is exhausted.
                            m_Context.ComparisonModels.Add(model);                            
                        }
                        m_Context.SaveChanges();
                    }
                }
                transaction.Commit();
            }
            
            return CreatedAtRoute("GetProject", new {projectId = project.ProjectId}, GetProjectPayload(project, m_Context));
        }
        
        /// <summary>
        /// Copies one stored sample comparison, together with its difference models, onto the given
        /// project and returns the new row. It is used by Compare in place of a real comparison
        /// job.
        /// </summary>
        private ComparisonResult AddSampleComparison(Project project)
        {
            using(var sampleConnection = new SqliteConnection("Data Source = sample.db"))
            {
                sampleConnection.Open();

                var random = new Random();
                // Next(0, 3) yields 0, 1 or 2, which selects the first, second or third row read
                // from the Comparisons table in sample.db.
                var comparisonId = random.Next(0, 3);
                var transaction = sampleConnection.BeginTransaction();
                ComparisonResult comparison = null;
                var id = 0;
                
                using (var sampleCommand = sampleConnection.CreateCommand())
                {
                    sampleCommand.CommandText =
                        "SELECT * FROM \"Comparisons\"";

                    using (var reader = sampleCommand.ExecuteReader())
                    {
                        var count = 0;
                        while (reader.Read())
                        {
                            // Rows are counted as they are read. Only the row whose position
                            // equals the random pick is copied, for example the second row when
                            // comparisonId is 1.
                            if (comparisonId == count)
                            {
                                comparison = new ComparisonResult
                                {
                                    ProjectId = project.ProjectId,
                                    XDatabaseName = "pagila",
                                    YDatabaseName = "pagila",
                                    CreatedAt = DateTime.UtcNow,
                                    Duration = (long) reader["Duration"],
                                    Status = (string) reader["Status"]
                                };
                                // Keeps the sample's own id so that only its models are copied
                                // below.
                                id = Convert.ToInt32(reader["Id"]);
                                m_Context.Comparisons.Add(comparison);
                                m_Context.SaveChanges();
                            }
                            count++;
                        }
                    }
                    
                    // Restricts the models to the chosen sample comparison. id is an int, so its
                    // text is numeric.
                    sampleCommand.CommandText =
                        "SELECT * FROM \"ComparisonModels\" WHERE \"ComparisonResultId\" = " + id;
                    
                    using (var reader = sampleCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var model = new ComparisonModel
                            {
                                ComparisonResultId = comparison.Id,
                                Status = Convert.ToString(reader["Status"]),
                                Name = Convert.ToString(reader["Name"]),
                                XSchema = reader["XSchema"] is DBNull ? string.Empty : Convert.ToString(reader["XSchema"]),
                                YSchema = reader["YSchema"] is DBNull ? string.Empty : Convert.ToString(reader["YSchema"]),
                                DifferenceObjectType = Convert.ToString(reader["DifferenceObjectType"]),
                                X = reader["X"] is DBNull ? default(uint?) : Convert.ToUInt32(reader["X"]),
                                Y = reader["Y"] is DBNull ? default(uint?) : Convert.ToUInt32(reader["Y"]),
                                SerializedComparison = Convert.ToString(reader["SerializedComparison"])
                            };

                            m_Context.ComparisonModels.Add(model);                            
                        }
                        m_Context.SaveChanges();
                    }
                }
                transaction.Commit();

                return comparison;
            }
        }

        [HttpPut("{projectId}")]
        public IActionResult Put(int projectId, [FromBody] Project project)
        {

            // The id in the route must equal the body's ProjectId, which stops one project's body
            // from being written over another project.
            if(!ModelState.IsValid || project == null || project.ProjectId != projectId || !m_LicenceService.GetLicenceInfo().LicenceActive)
            {
                return BadRequest();
            }

            //Find the model that matches the provided projectId
            var modelToUpdate = FindProject(projectId);

            if (modelToUpdate == null)
            {
                return NotFound();
            }

            // Fields are copied one by one onto the tracked entity. Anything not listed, such as
            // CreatedAt, SharedProjectToken and SharedAt, keeps its stored value.
            modelToUpdate.XConnectionId = project.XConnectionId;
            modelToUpdate.YConnectionId = project.YConnectionId;
            modelToUpdate.IsSample = project.IsSample;
            modelToUpdate.Name = project.Name;
            modelToUpdate.Description = project.Description;
            modelToUpdate.XDatabaseToCompare = project.XDatabaseToCompare;
            modelToUpdate.XSchemaToCompare = project.XSchemaToCompare;
            modelToUpdate.YDatabaseToCompare = project.YDatabaseToCompare;
            modelToUpdate.YSchemaToCompare = project.YSchemaToCompare;
            modelToUpdate.IgnoreWhitespaceWhenComparingFunctions = project.IgnoreWhitespaceWhenComparingFunctions;
            modelToUpdate.IgnoreTablePartitions = project.IgnoreTablePartitions;
            modelToUpdate.IgnoreCodeComments = project.IgnoreCodeComments;
            modelToUpdate.IgnoreCase = project.IgnoreCase;
            modelToUpdate.IgnoreColumnOrder = project.IgnoreColumnOrder;
            modelToUpdate.IgnoreOwner = project.IgnoreOwner;
            modelToUpdate.IgnoreTablespace = project.IgnoreTablespace;
            modelToUpdate.IgnorePrivileges = project.IgnorePrivileges;
            modelToUpdate.IgnoreDefaults = project.IgnoreDefaults;
            modelToUpdate.IgnoreStatistics = project.IgnoreStatistics;
            // A null exclusion filter is stored as an empty string.
            modelToUpdate.ExcludeTablesLike = project.ExcludeTablesLike ?? string.Empty;
            modelToUpdate.ExcludeNamePatterns = project.ExcludeNamePatterns;
            
            modelToUpdate.CompareAccessMethods = project.CompareAccessMethods;
            modelToUpdate.CompareCasts = project.CompareCasts;
            modelToUpdate.CompareCollations = project.CompareCollations;
            modelToUpdate.CompareCompositeTypes = project.CompareCompositeTypes;
            modelToUpdate.CompareConversions = project.CompareConversions;
            modelToUpdate.CompareDatabases = project.CompareDatabases;
            modelToUpdate.CompareDomains = project.CompareDomains;
            modelToUpdate.CompareEnums = project.CompareEnums;
            modelToUpdate.CompareEventTriggers = project.CompareEventTriggers;
            modelToUpdate.CompareExtensions = project.CompareExtensions;
            modelToUpdate.CompareForeignDataWrappers = project.CompareForeignDataWrappers;
            modelToUpdate.CompareForeignServers = project.CompareForeignServers;
            modelToUpdate.CompareForeignTables = project.CompareForeignTables;
            modelToUpdate.CompareFunctions = project.CompareFunctions;
            modelToUpdate.CompareIndexes = project.CompareIndexes;
            modelToUpdate.CompareMaterializedViews = project.CompareMaterializedViews;
            modelToUpdate.CompareOperatorFamilies = project.CompareOperatorFamilies;
            modelToUpdate.CompareOperators = project.CompareOperators;
            modelToUpdate.ComparePolicies = project.ComparePolicies;
            modelToUpdate.CompareProcedures = project.CompareProcedures;
            modelToUpdate.ComparePublications = project.ComparePublications;
            modelToUpdate.CompareRoles = project.CompareRoles;
            modelToUpdate.CompareSchemas = project.CompareSchemas;
            modelToUpdate.CompareSequences = project.CompareSequences;
            modelToUpdate.CompareStatistics = project.CompareStatistics;
            modelToUpdate.CompareSubscriptions = project.CompareSubscriptions;
            modelToUpdate.CompareTables = project.CompareTables;
            modelToUpdate.CompareTablespaces = project.CompareTablespaces;
            modelToUpdate.CompareTextSearchConfigurations = project.CompareTextSearchConfigurations;
            modelToUpdate.CompareTextSearchDictionaries = project.CompareTextSearchDictionaries;
            modelToUpdate.CompareTextSearchParsers = project.CompareTextSearchParsers;
            modelToUpdate.CompareTextSearchTemplates = project.CompareTextSearchTemplates;
            modelToUpdate.CompareTriggers = project.CompareTriggers;
            modelToUpdate.CompareUserMappings = project.CompareUserMappings;
            modelToUpdate.CompareViews = project.CompareViews;
            modelToUpdate.CompareAggregates = project.CompareAggregates;
            modelToUpdate.CompareRanges = project.CompareRanges;
            modelToUpdate.CompareSettings = project.CompareSettings;
            
            modelToUpdate.PreDeployScript = project.PreDeployScript;
            modelToUpdate.PostDeployScript = project.PostDeployScript;
            modelToUpdate.PreDeployScriptPath = project.PreDeployScriptPath;
            modelToUpdate.PostDeployScriptPath = project.PostDeployScriptPath;
            modelToUpdate.PreDeployScriptSource = project.PreDeployScriptSource;
            modelToUpdate.PostDeployScriptSource = project.PostDeployScriptSource;
            
            modelToUpdate.XSourceType = project.XSourceType;
            modelToUpdate.YSourceType = project.YSourceType;
            modelToUpdate.XFilePath = project.XFilePath;
            modelToUpdate.YFilePath = project.YFilePath;

            m_Context.Projects.Update(modelToUpdate);
            m_Context.SaveChanges();
            m_SentryLogger.Log("Project edited");

            // After the save, shared projects also push the edited version to the sharing service.
            // TryUpdateProject's return value is not checked, so the response stays 200 either
            // way.
            if (!string.IsNullOrWhiteSpace(modelToUpdate.SharedProjectToken))
            {
                SharedProjectsService.TryUpdateProject(modelToUpdate);
            }
             
            var response = Json(GetProjectPayload(modelToUpdate, m_Context));
            response.StatusCode = 200;
            return response;
        }

        [HttpDelete("{id}")]
        public IActionResult Delete(int id)
        {
            var project = FindProject(id);

            // Sharing is stopped before the project row is removed.
            if (!string.IsNullOrWhiteSpace(project.SharedProjectToken))
            {
                SharedProjectsService.StopSharingProject(project);
            }
            
            // A sample project owns the two connection rows CreateSampleProject made for it, so
            // they are deleted together with it.
            if (project.IsSample)
            {
                var c1 = m_Context.ConnectionDetails.Find(project.XConnectionId);
                var c2 = m_Context.ConnectionDetails.Find(project.YConnectionId);
                m_Context.ConnectionDetails.Remove(c1);
                m_Context.ConnectionDetails.Remove(c2);
            }
            
            // One SaveChanges removes the project and, for samples, both connections.
            m_Context.Projects.Remove(project);
            m_Context.SaveChanges();
            
            m_SentryLogger.Log("Project deleted");
            
            return Ok();
        }
    }
    
}
