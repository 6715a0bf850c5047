/*
 * Serves the snapshot REST endpoints: it lists active snapshots, reads one snapshot, returns the
 * CREATE script for one object in a snapshot's catalog, deletes snapshots and starts new ones.
 * Creation runs in the background. Post checks the input, StartSnapshotJob creates a task record
 * and enqueues CreateSnapshot with Hangfire, and the client is sent to the task progress route
 * keyed by the job id. CreateSnapshot later captures the catalog, saves it through the EF Core
 * context and marks the task as succeeded or failed. The script endpoint passes the stored
 * catalog, and where needed the project's scripting options, to the scripter that matches the
 * object type.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using Hangfire;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using DraraVia.Models;
using DraraVia.Presentation;
using DraraVia.Services;
using Scripting.Statements.Create.Table;
using Scripting.Statements.Create.Table.Constraints;

namespace DraraVia.Controllers
{
    /// <summary>
    /// The [controller] token resolves to the class name without its Controller suffix, so every
    /// route here sits under api/Snapshots.
    /// </summary>
    [Route("api/[controller]")]
    public class SnapshotsController : Controller
    {
        /// <summary>
        /// Route name of the single-snapshot GET. TasksController also uses this name to redirect
        /// finished snapshot tasks, so renaming the value changes both ends.
        /// </summary>
        internal const string GET_SNAPSHOT_ROUTE = "GetSnapshot";
        /// <summary>
        /// Each scripter below handles one object type. The object-type chain in the script
        /// endpoint picks which one runs.
        /// </summary>
        readonly ICreateAccessMethodScripter m_CreateAccessMethodScripter;
        readonly ICreateCastScripter m_CreateCastScripter;
        readonly ICreateCollationScripter m_CreateCollationScripter;
        readonly ICreateCompositeTypeScripter m_CreateCompositeTypeScripter;
        readonly ICreateConversionScripter m_CreateConversionScripter;
        readonly ICreateDatabaseScripter m_CreateDatabaseScripter;
        readonly ICreateDomainScripter m_CreateDomainScripter;
        readonly ICreateEnumScripter m_CreateEnumScripter;
        readonly ICreateEventTriggerScripter m_CreateEventTriggerScripter;
        readonly ICreateExtensionScripter m_CreateExtensionScripter;
        readonly ICreateForeignDataWrapperScripter m_CreateForeignDataWrapperScripter;
        readonly ICreateForeignTableScripter m_CreateForeignTableScripter;
        readonly ICreateFunctionScripter m_CreateFunctionScripter;
        readonly ICreateIndexScripter m_CreateIndexScripter;
        readonly ICreateMaterializedViewScripter m_CreateMaterializedViewScripter;
        readonly ICreateOperatorFamilyScripter m_CreateOperatorFamilyScripter;
        readonly ICreateOperatorScripter m_CreateOperatorScripter;
        readonly ICreatePolicyScripter m_CreatePolicyScripter;
        readonly ICreatePublicationScripter m_CreatePublicationScripter;
        readonly ICreateSchemaScripter m_CreateSchemaScripter;
        readonly ICreateSequenceScripter m_CreateSequenceScripter;
        readonly ICreateServerScripter m_CreateServerScripter;
        readonly ICreateStatisticsScripter m_CreateStatisticsScripter;
        readonly ICreateSubscriptionScripter m_CreateSubscriptionScripter;
        readonly ICreateTableScripter m_CreateTableScripter;
        readonly ICreateTablespaceScripter m_CreateTablespaceScripter;
        readonly ICreateTextSearchConfigurationScripter m_CreateTextSearchConfigurationScripter;
        readonly ICreateTextSearchDictionaryScripter m_CreateTextSearchDictionaryScripter;
        readonly ICreateTextSearchParser m_CreateTextSearchParser;
        readonly ICreateTextSearchTemplateScripter m_CreateTextSearchTemplateScripter;
        readonly ICreateTriggerScripter m_CreateTriggerScripter;
        readonly ICreateUserMappingScripter m_CreateUserMappingScripter;
        readonly ICreateUserScripter m_CreateUserScripter;
        readonly ICreateViewScripter m_CreateViewScripter;
        private readonly ILogger<SnapshotsController> m_Logger;
        private readonly ISentryLogger m_SentryLogger;
        /// <summary>
        /// Set at the end of CreateSnapshot. An AutoResetEvent releases a single waiter and then
        /// resets itself. Because it is an instance field, only code holding the controller
        /// instance that ran the job sees the signal.
        /// </summary>
        public AutoResetEvent SnapshotCreatedEvent = new(false);
        readonly ISnapshotter m_Snapshotter;
        readonly ITaskService m_TaskService;
        /// <summary>
        /// Shared by every query and save in this controller. FindSnapshot reads through it without
        /// tracking, and CreateSnapshot and Delete write through it.
        /// </summary>
        private readonly PgCompareContext m_Context;

        /// <summary>
        /// Every dependency comes from the constructor and is stored unchanged. The ordering of the
        /// parameters has no effect, because each one is assigned to its field by name.
        /// </summary>
        public SnapshotsController(
            PgCompareContext connectionContext,
            ISnapshotter snapshotter,
            ICreateDatabaseScripter createDatabaseScripter,
            ICreateTableScripter createTableScripter,
            ICreateViewScripter createViewScripter,
            ICreateTriggerScripter createTriggerScripter,
            ICreateFunctionScripter createFunctionScripter,
            ICreateUserScripter createUserScripter,
            ICreateIndexScripter createIndexScripter,
            ICreateSchemaScripter createSchemaScripter,
            ICreateCompositeTypeScripter createCompositeTypeScripter,
            ICreateDomainScripter createDomainScripter,
            ICreateMaterializedViewScripter createMaterializedViewScripter,
            ICreateExtensionScripter createExtensionScripter,
            ICreateAccessMethodScripter createAccessMethodScripter,
            ICreateCastScripter createCastScripter,
            ICreateConversionScripter createConversionScripter,
            ICreateEventTriggerScripter createEventTriggerScripter,
            ICreateForeignDataWrapperScripter createForeignDataWrapperScripter,
            ICreateOperatorFamilyScripter createOperatorFamilyScripter,
            ICreateTablespaceScripter createTablespaceScripter,
            ICreateServerScripter createServerScripter,
            ICreateTextSearchParser createTextSearchParser,
            ICreateTextSearchTemplateScripter createTextSearchTemplateScripter,
            ICreateTextSearchConfigurationScripter createTextSearchConfigurationScripter,
            ICreateTextSearchDictionaryScripter createTextSearchDictionaryScripter,
            ICreateUserMappingScripter createUserMappingScripter,
            ICreatePublicationScripter createPublicationScripter,
            ICreateSubscriptionScripter createSubscriptionScripter,
            ICreateStatisticsScripter createStatisticsScripter,
            ICreatePolicyScripter createPolicyScripter,
            ICreateEnumScripter createEnumScripter,
            ICreateCollationScripter createCollationScripter,
            ICreateSequenceScripter createSequenceScripter,
            ICreateOperatorScripter createOperatorScripter,
            ICreateForeignTableScripter createForeignTableScripter,
            ITaskService taskService,
            ILogger<SnapshotsController> logger,
            ISentryLogger sentryLogger
        )
        {
            m_Context = connectionContext;
            m_TaskService = taskService;
            m_Snapshotter = snapshotter;
            m_CreateDatabaseScripter = createDatabaseScripter;
            m_CreateTableScripter = createTableScripter;
            m_CreateViewScripter = createViewScripter;
            m_CreateTriggerScripter = createTriggerScripter;
            m_CreateFunctionScripter = createFunctionScripter;
            m_CreateUserScripter = createUserScripter;
            m_CreateIndexScripter = createIndexScripter;
            m_CreateSchemaScripter = createSchemaScripter;
            m_CreateCompositeTypeScripter = createCompositeTypeScripter;
            m_CreateDomainScripter = createDomainScripter;
            m_CreateMaterializedViewScripter = createMaterializedViewScripter;
            m_CreateExtensionScripter = createExtensionScripter;
            m_CreateAccessMethodScripter = createAccessMethodScripter;
            m_CreateCastScripter = createCastScripter;
            m_CreateConversionScripter = createConversionScripter;
            m_CreateEventTriggerScripter = createEventTriggerScripter;
            m_CreateForeignDataWrapperScripter = createForeignDataWrapperScripter;
            m_CreateOperatorFamilyScripter = createOperatorFamilyScripter;
            m_CreateTablespaceScripter = createTablespaceScripter;
            m_CreateServerScripter = createServerScripter;
            m_CreateTextSearchParser = createTextSearchParser;
            m_CreateTextSearchTemplateScripter = createTextSearchTemplateScripter;
            m_CreateTextSearchConfigurationScripter = createTextSearchConfigurationScripter;
            m_CreateTextSearchDictionaryScripter = createTextSearchDictionaryScripter;
            m_CreateUserMappingScripter = createUserMappingScripter;
            m_CreatePublicationScripter = createPublicationScripter;
            m_CreateSubscriptionScripter = createSubscriptionScripter;
            m_CreateStatisticsScripter = createStatisticsScripter;
            m_CreatePolicyScripter = createPolicyScripter;
            m_CreateEnumScripter = createEnumScripter;
            m_CreateCollationScripter = createCollationScripter;
            m_CreateSequenceScripter = createSequenceScripter;
            m_CreateOperatorScripter = createOperatorScripter;
            m_CreateForeignTableScripter = createForeignTableScripter;
            m_Logger = logger;
            m_SentryLogger = sentryLogger;
        }

        [HttpGet]
        public IActionResult Get()
        {
            // Lists only rows whose Active flag is set. Each row is rebuilt as a Cluster view of
            // its stored catalog, and CreatedAt becomes a short date-time string in the "g" format
            // of the current culture.
            var snapshots = m_Context.Snapshots
                .Where(s => s.Active)
                .Select(s => new Presentation.Snapshot()
                {
                    ConnectionDetailsId = s.ConnectionDetailsId,
                    Id = s.Id,
                    Name = s.Name,
                    Cluster = new Cluster(s.Catalog),
                    CreatedAt = s.CreatedAt.ToString("g")
                });
            // The status code is set explicitly, so the response is 200 even when the query
            // returns no rows, in which case it holds an empty array.
            var jsonResult = Json(snapshots);
            jsonResult.StatusCode = 200;
            return jsonResult;
        }

        // Get snapshot object DDL script
        [HttpGet("{id}/{project_id}/{object_type}/{object_id}")]
        public IActionResult Get(int id, int project_id, string object_type, uint object_id)
        {
            // Both the snapshot and the project are looked up before checking either one. A
            // missing value for either gives a 404.
            var snapshot = FindSnapshot(id);
            var project = m_Context.Projects.Where(p => p.ProjectId == project_id).FirstOrDefault();
            
            if (snapshot == null || project == null)
                return NotFound();

            // The project's scripting options are passed only to the scripters whose GetScript
            // overload takes them. The others see only the catalog and the object id.
            var cmpObjectParams = project.GetScriptingOptions();

            // Lowercasing lets the literal comparisons below match any casing, so "Table" and
            // "TABLE" both reach the table scripter. Multi-word types keep their spaces, so a URL
            // segment such as "materialized%20view" arrives as "materialized view".
            object_type = object_type.ToLower();

            // An object type that matches no branch leaves this empty string. The endpoint then
            // still answers 200, with a body of {"script": ""}.
            string script = string.Empty;
            if ("database" == object_type)
            {
                script = m_CreateDatabaseScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if ("table" == object_type)
            {
                script = m_CreateTableScripter.GetScript(snapshot.Catalog, cmpObjectParams, object_id);
            }
            else if ("view" == object_type)
            {
                script = m_CreateViewScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if ("trigger" == object_type)
            {
                script = m_CreateTriggerScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if ("function" == object_type || "procedure" == object_type)
            {
                // "function" and "procedure" both go to the function scripter.
                script = m_CreateFunctionScripter.GetScript(snapshot.Catalog, cmpObjectParams, object_id);
            }
            else if ("role" == object_type)
            {
                script = m_CreateUserScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if ("index" == object_type)
            {
                script = m_CreateIndexScripter.GetScript(snapshot.Catalog, cmpObjectParams, object_id);
            }
            else if ("schema" == object_type)
            {
                script = m_CreateSchemaScripter.GetScript(snapshot.Catalog, cmpObjectParams, object_id);
            }
            else if ("composite type" == object_type)
            {
                script = m_CreateCompositeTypeScripter.GetScript(snapshot.Catalog, cmpObjectParams, object_id);
            }
            else if ("domain" == object_type)
            {
                script = m_CreateDomainScripter.GetScript(snapshot.Catalog, cmpObjectParams, object_id);
            }
            else if ("materialized view" == object_type)
            {
                script = m_CreateMaterializedViewScripter.GetScript(snapshot.Catalog, cmpObjectParams, object_id);
            }
            else if ("extension" == object_type)
            {
                script = m_CreateExtensionScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if ("access method" == object_type)
            {
                script = m_CreateAccessMethodScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if ("cast" == object_type)
            {
                script = m_CreateCastScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if ("conversion" == object_type)
            {
                script = m_CreateConversionScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if ("event trigger" == object_type)
            {
                script = m_CreateEventTriggerScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if ("foreign data wrapper" == object_type)
            {
                script = m_CreateForeignDataWrapperScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if ("operator family" == object_type)
            {
                script = m_CreateOperatorFamilyScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if ("tablespace" == object_type)
            {
                script = m_CreateTablespaceScripter.GetScript(snapshot.Catalog, cmpObjectParams, object_id);
            }
            else if ("server" == object_type)
            {
                script = m_CreateServerScripter.GetScript(snapshot.Catalog, cmpObjectParams, object_id);
            }
            else if ("text search parser" == object_type)
            {
                script = m_CreateTextSearchParser.GetScript(snapshot.Catalog, object_id);
            }
            else if ("text search template" == object_type)
            {
                script = m_CreateTextSearchTemplateScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if ("text search configuration" == object_type)
            {
                script = m_CreateTextSearchConfigurationScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if ("text search dictionary" == object_type)
            {
                script = m_CreateTextSearchDictionaryScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if ("user mapping" == object_type)
            {
                script = m_CreateUserMappingScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if (ComparisonObjectType.Publication.DisplayName.Equals(object_type, StringComparison.InvariantCultureIgnoreCase))
            {
                // From here on, the object type is compared case-insensitively with the display
                // names of ComparisonObjectType instead of fixed literals, so the spelling these
                // branches accept follows those display names.
                script = m_CreatePublicationScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if (ComparisonObjectType.Subscription.DisplayName.Equals(object_type, StringComparison.InvariantCultureIgnoreCase))
            {
                script = m_CreateSubscriptionScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if (ComparisonObjectType.Statistics.DisplayName.Equals(object_type, StringComparison.InvariantCultureIgnoreCase))
            {
                script = m_CreateStatisticsScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if (ComparisonObjectType.Policy.DisplayName.Equals(object_type, StringComparison.InvariantCultureIgnoreCase))
            {
                script = m_CreatePolicyScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if (ComparisonObjectType.Enum.DisplayName.Equals(object_type, StringComparison.InvariantCultureIgnoreCase))
            {
                script = m_CreateEnumScripter.GetScript(snapshot.Catalog, cmpObjectParams, object_id);
            }
            else if (ComparisonObjectType.Collation.DisplayName.Equals(object_type, StringComparison.InvariantCultureIgnoreCase))
            {
                script = m_CreateCollationScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if (ComparisonObjectType.Sequence.DisplayName.Equals(object_type, StringComparison.InvariantCultureIgnoreCase))
            {
                script = m_CreateSequenceScripter.GetScript(snapshot.Catalog, cmpObjectParams, object_id);
            }
            else if (ComparisonObjectType.Operator.DisplayName.Equals(object_type, StringComparison.InvariantCultureIgnoreCase))
            {
                script = m_CreateOperatorScripter.GetScript(snapshot.Catalog, object_id);
            }
            else if (ComparisonObjectType.ForeignTable.DisplayName.Equals(object_type, StringComparison.InvariantCultureIgnoreCase))
            {
                script = m_CreateForeignTableScripter.GetScript(snapshot.Catalog, cmpObjectParams, object_id);
            }

            // The body is always an object with a single "script" property.
            var jsonResult = Json(new { script = script });
            jsonResult.StatusCode = 200;
            return jsonResult;
        }

        /// <summary>
        /// Registered under GET_SNAPSHOT_ROUTE. It returns the snapshot whatever its Active flag
        /// is, unlike the list endpoint, and uses the same presentation shape as the list.
        /// </summary>
        [HttpGet("{id}", Name = GET_SNAPSHOT_ROUTE)]
        public IActionResult Get(int id)
        {
            Models.Snapshot snapshot = FindSnapshot(id);
            if (snapshot == null)
                return NotFound();

            var presentationSnapshot = new Presentation.Snapshot
            {
                ConnectionDetailsId = snapshot.ConnectionDetailsId,
                Id = snapshot.Id,
                Name = snapshot.Name,
                CreatedAt = snapshot.CreatedAt.ToString("g"),
                Cluster = new Cluster(snapshot.Catalog)
            };

            var jsonResult = Json(presentationSnapshot);
            jsonResult.StatusCode = 200;
            return jsonResult;
        }

        [HttpPost]
        public IActionResult Post([FromBody] NewSnapshotOptions snapshotOptions)
        {
            // A body that fails model binding or validation, or is missing entirely, gives a 400
            // before any lookup happens.
            if (!ModelState.IsValid || snapshotOptions == null)
                return BadRequest();

            // The connection must exist before any task or job is created. An unknown id gives a
            // 404 and nothing is enqueued.
            ConnectionDetails connectionDetails = FindConnectionDetails(snapshotOptions.ConnectionDetailsId);
            if (connectionDetails == null)
                return NotFound();

            string jobId = StartSnapshotJob(connectionDetails, snapshotOptions.Name);

            // Answers 202 with a Location header built from the "GetTask" route, which is the task
            // progress endpoint. The id in that route is the Hangfire job id, not the task's own
            // id.
            return AcceptedAtRoute("GetTask", new { id = jobId }, new { });
        }

        private Models.Snapshot FindSnapshot(int snapshotId)
        {
            // AsNoTracking returns a detached entity, or null when no row has that id. Callers
            // must handle the null case.
            return m_Context.Snapshots.AsNoTracking().FirstOrDefault(t => t.Id == snapshotId);
        }

        private ConnectionDetails FindConnectionDetails(int connectionDetailsId)
        {
            // Unlike FindSnapshot, this query tracks the entity it returns. It returns null when
            // the id is unknown.
            return m_Context.ConnectionDetails.FirstOrDefault(t => t.Id == connectionDetailsId);
        }

        /// <summary>
        /// The task has to exist before the job is enqueued, because the job expression captures
        /// task.Id. The job id is known only after Enqueue returns, so it is attached to the task
        /// afterwards. Task lookups by job id rely on that later link.
        /// </summary>
        private string StartSnapshotJob(ConnectionDetails connectionDetails, string name)
        {
            AppTask task = m_TaskService.CreateTask();
            task.ResourceType = ResourceType.Snapshot;
            // Hangfire records the method and serializes its arguments, so the job receives the
            // connection details as they stood at enqueue time. It runs later on a separately
            // activated controller instance.
            string jobId = BackgroundJob.Enqueue(() => CreateSnapshot(task.Id, connectionDetails, name));
            // This links the Hangfire job id to the task, which lets TasksController find the task
            // from the id the client was given.
            m_TaskService.UpdateTaskJobId(task.Id, jobId);

            return jobId;
        }

        /// <summary>
        /// Public so that Hangfire can invoke it from the enqueued expression. It is the background
        /// body of a snapshot job and writes its outcome to the task identified by taskId.
        /// </summary>
        public void CreateSnapshot(int taskId, ConnectionDetails connectionDetails, string name)
        {
            try
            {
                m_SentryLogger.Log("Snapshot started");
                // Captures the catalog with a default SnapshotOptions. The four remaining
                // arguments are passed as null.
                var catalog = m_Snapshotter.TakeSnapshot(connectionDetails, new SnapshotOptions(), null, null, null, null);

                // The creation time is stored in UTC. The read endpoints format it with "g" when
                // they return it.
                DateTime createdAt = DateTime.UtcNow;

                // When no name is supplied, the snapshot is named after the connection and its
                // database. A connection named "prod" on database "app" gives "prod/app".
                Models.Snapshot snapshot = new Models.Snapshot
                {
                    Catalog = catalog,
                    ConnectionDetailsId = connectionDetails.Id,
                    CreatedAt = createdAt,
                    Name = name ?? connectionDetails.Name + "/" + connectionDetails.Database,
                    Active = true
                };
                m_Context.Snapshots.Add(snapshot);

                // snapshot.Id is read only after SaveChanges, which fills in the generated key for
                // the new row.
                m_Context.SaveChanges();

                // Setting ResourceId makes TasksController.Get redirect to this snapshot instead
                // of returning a status object.
                var task = m_TaskService.GetTaskById(taskId);
                task.ResourceId = snapshot.Id;
                task.TaskStatus = Models.TaskStatus.Success;
                m_SentryLogger.Log("Snapshot created");
            }
            catch (Exception exc)
            {
                // On any exception the error is sent to both loggers, and the task is marked Fail
                // with the exception message. The task endpoints then return that message as
                // Error.
                m_SentryLogger.LogException(exc);
                m_Logger.LogError(exc, "Error while creating snapshot");
                var task = m_TaskService.GetTaskById(taskId);
                task.TaskStatus = Models.TaskStatus.Fail;
                task.ErrorMessage = exc.Message;
            }
            // Placed after the try/catch, so the event is set on both the success path and the
            // failure path.
            SnapshotCreatedEvent.Set();
        }


        [HttpDelete("{id}")]
        public IActionResult Delete(int id)
        {
            // FindSnapshot returns an untracked entity. Remove attaches it and marks it Deleted,
            // so SaveChanges issues the delete without loading the row a second time.
            var snapshot = FindSnapshot(id);
            if (snapshot == null)
                return NotFound();
            m_Context.Snapshots.Remove(snapshot);
            m_Context.SaveChanges();
            m_SentryLogger.Log("Snapshot deleted");

            return Ok();
        }
    }
}
