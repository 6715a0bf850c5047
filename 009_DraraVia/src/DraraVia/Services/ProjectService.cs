/*
 * Manages comparison projects over Entity Framework Core. It lists, creates, edits and deletes
 * projects, lists their comparisons and deployments, and starts comparison runs. Project reads are
 * shaped into anonymous payload objects by ToPayload, which also sums up each project's finished
 * comparisons. A comparison run inserts an in-progress ComparisonResult and a task, then hands the
 * work to the orchestration service on a background task and returns a GUID job id at once. Sample
 * projects skip real databases: their connections, comparisons and comparison models are copied
 * from a bundled SQLite file, sample.db, in the application's base directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using DraraVia.Controllers;
using DraraVia.Models;
using TaskStatus = DraraVia.Models.TaskStatus;

namespace DraraVia.Services
{
    /// <summary>
    /// Every member shares the injected m_Context. Entities added or changed by one step stay
    /// staged there until the next SaveChanges call on that same instance writes them.
    /// </summary>
    public class ProjectService : IProjectService
    {
        /// <summary>
        /// Main context used for tracked lookups and for every write, including the rows copied by
        /// the sample loaders and the placeholder inserted by EnqueueComparisonJob.
        /// </summary>
        private readonly PgCompareContext m_Context;
        private readonly IComparisonOrchestrationService m_ComparisonOrchestration;
        /// <summary>
        /// Supplies a separate context for the raw-SQL listings in GetComparisons and
        /// GetDeployments; those rows are read without change tracking.
        /// </summary>
        private readonly IDbContextCreator m_DbContextCreator;
        private readonly ISentryLogger m_SentryLogger;

        private readonly ITaskService m_TaskService;
        private readonly Utils.ILicenceService m_LicenceService;

        public ProjectService(
            PgCompareContext context,
            IComparisonOrchestrationService comparisonOrchestration,
            ITaskService taskService,
            IDbContextCreator dbContextCreator,
            ISentryLogger sentryLogger,
            Utils.ILicenceService licenceService)
        {
            m_Context = context;
            m_ComparisonOrchestration = comparisonOrchestration;
            m_TaskService = taskService;
            m_DbContextCreator = dbContextCreator;
            m_SentryLogger = sentryLogger;
            m_LicenceService = licenceService;
        }

        /// <summary>
        /// Ordering runs in the database. AsEnumerable then switches to client evaluation, so
        /// ToPayload runs once per project and issues its own summary queries for each one.
        /// </summary>
        public IEnumerable<object> GetAll()
        {
            return m_Context.Projects.AsNoTracking().OrderBy(p => p.Name).AsEnumerable()
                .Select(ToPayload);
        }

        /// <summary>
        /// Returns null, not an exception, when no project has the id, so callers must check for
        /// null.
        /// </summary>
        public object Get(int projectId)
        {
            var project = FindProject(projectId);
            return project != null ? ToPayload(project) : null;
        }

        /// <summary>
        /// Lists only active comparisons of the project, newest first, as lightweight anonymous
        /// objects.
        /// </summary>
        public IEnumerable<object> GetComparisons(int projectId)
        {
            var connection = m_DbContextCreator.Create();
            // The {0} placeholder is not string formatting: FromSqlRaw turns projectId into a
            // database parameter. The selected columns must cover what the ComparisonResult
            // mapping needs, or materialization fails.
            var query = "SELECT Id, Active, CreatedAt, Status, InProgress, IsStarred, Note, IsSingleSchemaComparison, ProjectId, XSnapshotId, YSnapshotId, XDatabaseName, YDatabaseName, XSchemaName, YSchemaName, Duration, SerializedDependencies, ComparisonOptions " +
                        "FROM Comparisons " +
                        "WHERE Active = true AND ProjectId = {0} ORDER BY CreatedAt DESC";

            // OfType<object> drops any null produced by ToComparisonObject, so the sequence never
            // holds null entries.
            return connection.Comparisons
                .FromSqlRaw(query, projectId)

                .AsNoTracking()
                .AsEnumerable()
                .Select(ToComparisonObject)
                .OfType<object>();
        }

        /// <summary>
        /// Lists all deployments of the project, newest first, each wrapped by ToDeploymentObject.
        /// Unlike comparisons, this list has no Active filter.
        /// </summary>
        public IEnumerable<object> GetDeployments(int projectId)
        {
            var connection = m_DbContextCreator.Create();  
            // As in GetComparisons, {0} is bound as a parameter by FromSqlRaw, not spliced into
            // the text.
            var query = "SELECT Id, ScriptText, DeploymentResult, ErrorMessage, TargetName, DatabaseName, NumChanges, CreatedAt, ProjectId, ComparisonBeforeDeployId, ReComparisonAfterDeployId, ConnectionDetailsId FROM Deployments WHERE ProjectId = {0} ORDER BY CreatedAt DESC";

            return connection.Deployments
                .FromSqlRaw(query, projectId)
                .AsNoTracking()
                .AsEnumerable()
                .Select(ToDeploymentObject);
        }

        /// <summary>
        /// Stamps the creation time in UTC, overwriting any value the caller sent. The save fills
        /// in the generated ProjectId before ToPayload reads it.
        /// </summary>
        public object Create(Project project)
        {
            project.CreatedAt = DateTime.UtcNow;
            m_Context.Projects.Add(project);
            m_Context.SaveChanges();
            m_SentryLogger.Log("Project created");
            return ToPayload(project);
        }

        /// <summary>
        /// Builds a sample project with two sample connections and then copies every comparison
        /// from sample.db into it, so the new project opens with history to explore.
        /// </summary>
        public object CreateSample()
        {
            var sampleSource = new ConnectionDetails
            {
                Name = "test environment",
                Database = "pagila",
                Host = "localhost",
                Port = "5432",
                Username = "postgres"
            };

            var sampleTarget = new ConnectionDetails
            {
                Name = "staging environment",
                Database = "pagila",
                Host = "localhost",
                Port = "5432",
                Username = "postgres"
            };
            // The connections must be saved first: the database assigns their Ids, and the project
            // below stores those Ids in XConnectionId and YConnectionId.
            m_Context.ConnectionDetails.Add(sampleSource);
            m_Context.ConnectionDetails.Add(sampleTarget);
            m_Context.SaveChanges();

            var sampleProject = new Project
            {
                Description =
                    "A sample project for you to explore. Everything is safe to experiment with.",
                Name = "Pagila Sample Project",
                CreatedAt = DateTime.UtcNow,
                XConnectionId = sampleSource.Id,
                YConnectionId = sampleTarget.Id,
                XDatabaseToCompare = "pagila",
                YDatabaseToCompare = "pagila",
                IsSample = true,
            };

            // Saving here gives the project its ProjectId, which LoadSampleData writes into every
            // copied comparison.
            m_Context.Projects.Add(sampleProject);
            m_Context.SaveChanges();
            m_SentryLogger.Log("Sample project created");
            LoadSampleData(sampleProject, true);
            return ToPayload(sampleProject);
        }

        /// <summary>
        /// Copies the editable settings from the incoming project onto the tracked one and saves.
        /// ProjectId and CreatedAt are not copied, so they keep their stored values. Returns null
        /// when the id is unknown.
        /// </summary>
        public object Update(int projectId, Project project)
        {
            var existingProject = FindProject(projectId);
            if (existingProject == null) return null;

            existingProject.XConnectionId = project.XConnectionId;
            existingProject.YConnectionId = project.YConnectionId;
            existingProject.IsSample = project.IsSample;
            existingProject.Name = project.Name;
            existingProject.Description = project.Description;
            existingProject.XDatabaseToCompare = project.XDatabaseToCompare;
            existingProject.XSchemaToCompare = project.XSchemaToCompare;
            existingProject.YDatabaseToCompare = project.YDatabaseToCompare;
            existingProject.YSchemaToCompare = project.YSchemaToCompare;
            existingProject.IgnoreWhitespaceWhenComparingFunctions =
                project.IgnoreWhitespaceWhenComparingFunctions;
            existingProject.IgnoreTablePartitions = project.IgnoreTablePartitions;
            existingProject.IgnoreCodeComments = project.IgnoreCodeComments;
            existingProject.IgnoreCase = project.IgnoreCase;
            existingProject.IgnoreColumnOrder = project.IgnoreColumnOrder;
            existingProject.IgnoreOwner = project.IgnoreOwner;
            existingProject.IgnoreTablespace = project.IgnoreTablespace;
            existingProject.IgnorePrivileges = project.IgnorePrivileges;
            existingProject.IgnoreDefaults = project.IgnoreDefaults;
            existingProject.IgnoreStatistics = project.IgnoreStatistics;
            // Clamps the parallelism to at least one connection: for example 0 or -3 is stored as
            // 1, while 4 stays 4.
            existingProject.MaxParallelConnections = project.MaxParallelConnections < 1 ? 1 : project.MaxParallelConnections;
            // A null table-exclusion pattern is stored as an empty string. ExcludeNamePatterns on
            // the next line is copied as is, null included.
            existingProject.ExcludeTablesLike = project.ExcludeTablesLike ?? string.Empty;
            existingProject.ExcludeNamePatterns = project.ExcludeNamePatterns;

            existingProject.CompareAccessMethods = project.CompareAccessMethods;
            existingProject.CompareCasts = project.CompareCasts;
            existingProject.CompareCollations = project.CompareCollations;
            existingProject.CompareCompositeTypes = project.CompareCompositeTypes;
            existingProject.CompareConversions = project.CompareConversions;
            existingProject.CompareDatabases = project.CompareDatabases;
            existingProject.CompareDomains = project.CompareDomains;
            existingProject.CompareEnums = project.CompareEnums;
            existingProject.CompareEventTriggers = project.CompareEventTriggers;
            existingProject.CompareExtensions = project.CompareExtensions;
            existingProject.CompareForeignDataWrappers = project.CompareForeignDataWrappers;
            existingProject.CompareForeignServers = project.CompareForeignServers;
            existingProject.CompareForeignTables = project.CompareForeignTables;
            existingProject.CompareFunctions = project.CompareFunctions;
            existingProject.CompareIndexes = project.CompareIndexes;
            existingProject.CompareMaterializedViews = project.CompareMaterializedViews;
            existingProject.CompareOperatorFamilies = project.CompareOperatorFamilies;
            existingProject.CompareOperators = project.CompareOperators;
            existingProject.ComparePolicies = project.ComparePolicies;
            existingProject.CompareProcedures = project.CompareProcedures;
            existingProject.ComparePublications = project.ComparePublications;
            existingProject.CompareRoles = project.CompareRoles;
            existingProject.CompareSchemas = project.CompareSchemas;
            existingProject.CompareSequences = project.CompareSequences;
            existingProject.CompareStatistics = project.CompareStatistics;
            existingProject.CompareSubscriptions = project.CompareSubscriptions;
            existingProject.CompareTables = project.CompareTables;
            existingProject.CompareTablespaces = project.CompareTablespaces;
            existingProject.CompareTextSearchConfigurations = project.CompareTextSearchConfigurations;
            existingProject.CompareTextSearchDictionaries = project.CompareTextSearchDictionaries;
            existingProject.CompareTextSearchParsers = project.CompareTextSearchParsers;
            existingProject.CompareTextSearchTemplates = project.CompareTextSearchTemplates;
            existingProject.CompareTriggers = project.CompareTriggers;
            existingProject.CompareUserMappings = project.CompareUserMappings;
            existingProject.CompareViews = project.CompareViews;
            existingProject.CompareAggregates = project.CompareAggregates;
            existingProject.CompareRanges = project.CompareRanges;
            existingProject.CompareSettings = project.CompareSettings;
            existingProject.PreDeployScript = project.PreDeployScript;
            existingProject.PostDeployScript = project.PostDeployScript;
            existingProject.PreDeployScriptPath = project.PreDeployScriptPath;
            existingProject.PostDeployScriptPath = project.PostDeployScriptPath;
            existingProject.PreDeployScriptSource = project.PreDeployScriptSource;
            existingProject.PostDeployScriptSource = project.PostDeployScriptSource;
            existingProject.XSourceType = project.XSourceType;
            existingProject.YSourceType = project.YSourceType;
            existingProject.XFilePath = project.XFilePath;
            existingProject.YFilePath = project.YFilePath;
            m_Context.Projects.Update(existingProject);
            m_Context.SaveChanges();
            m_SentryLogger.Log("Project edited");
            return ToPayload(existingProject);
        }

        /// <summary>
        /// Removes a project, its comparisons and, for sample projects, their connection details,
        /// all in one SaveChanges call. An unknown id does nothing.
        /// </summary>
        public void Delete(int projectId)
        {
            var project = FindProject(projectId);
            if (project == null) return;

            if (project.IsSample)
            {
                // Distinct makes a project whose X and Y point at the same connection check and
                // remove that connection only once. For example, X=5 and Y=5 yields just 5.
                foreach (int connectionId in new[] { project.XConnectionId, project.YConnectionId }.Distinct())
                {
                    // A connection shared with any other project is kept. Only connections
                    // referenced by this project alone are removed.
                    bool otherProjectsUsingConnection = m_Context.Projects
                        .Any(p => p.ProjectId != projectId &&
                                  (p.XConnectionId == connectionId || p.YConnectionId == connectionId));

                    var connectionDetails = m_Context.ConnectionDetails.Find(connectionId);
                    if (connectionDetails != null && !otherProjectsUsingConnection)
                    {
                        m_Context.ConnectionDetails.Remove(connectionDetails);
                    }
                }
            }

            // Comparisons are removed explicitly along with the project. Only the comparison rows
            // are removed here; deployments are not touched.
            var comparisons = m_Context.Comparisons.Where(c => c.ProjectId == projectId).ToList();
            if (comparisons.Count > 0)
            {
                m_Context.Comparisons.RemoveRange(comparisons);
            }

            m_Context.Projects.Remove(project);
            m_Context.SaveChanges();
            m_SentryLogger.Log("Project deleted");
        }

        /// <summary>
        /// Sample projects get a finished result at once: a comparison copied from sample.db and a
        /// task marked Success, with no real database work. Other projects queue a real background
        /// comparison. Both paths return a newly generated GUID job id, not the task id.
        /// </summary>
        public string StartComparison(int projectId)
        {
            var project = FindProject(projectId);
            if (project.IsSample)
            {
                var sampleComparison = AddSampleComparison(projectId);
                var sampleTask = m_TaskService.CreateTask();
                var sampleJobId = Guid.NewGuid().ToString();
                m_TaskService.UpdateTaskJobId(sampleTask.Id, sampleJobId);
                // These assignments go onto the task object returned by CreateTask. Unlike the job
                // id, they are not sent through a task-service call.
                sampleTask.ResourceType = ResourceType.Comparison;
                sampleTask.TaskStatus = TaskStatus.Success;
                sampleTask.ResourceId = sampleComparison.Id;
                return sampleJobId;
            }

            return EnqueueComparisonJob(projectId);
        }

        /// <summary>
        /// Re-compares after a deployment. It reuses the X snapshot of the comparison taken before
        /// that deployment and passes the deployment id on to the orchestration.
        /// </summary>
        public string StartReComparison(int projectId, int deploymentId)
        {
            // Include loads ComparisonBeforeDeploy together with the deployment in one query, so
            // its XSnapshotId can be read here.
            int? xSnapshotId = m_Context.Deployments.AsNoTracking()
                .Where(d => d.Id == deploymentId)
                .Include(d => d.ComparisonBeforeDeploy)
                .FirstOrDefault()
                .ComparisonBeforeDeploy.XSnapshotId;

            return EnqueueComparisonJob(projectId, xSnapshotId, deploymentId);
        }

        /// <summary>
        /// Runs the full comparison through the orchestration service. EnqueueComparisonJob calls
        /// it on a background task, filling in the task and result ids it created.
        /// </summary>
        public Task CreateComparison(int taskId, int projectId, int comparisonResultId, int? xSnapshotId = null, int? deploymentId = null)
        {
            return m_ComparisonOrchestration.RunAsync(taskId, projectId, comparisonResultId, xSnapshotId, deploymentId);
        }

        /// <summary>
        /// The order matters. The task is created first, then the placeholder result is saved so
        /// its Id exists, then that Id is linked to the task, and only then does the background run
        /// start. The caller gets the job id immediately, while the run continues on its own.
        /// </summary>
        private string EnqueueComparisonJob(int projectId, int? xSnapshotId = null, int? deploymentId = null)
        {
            var task = m_TaskService.CreateTask();
            task.ResourceType = ResourceType.Comparison;
            m_TaskService.AddProgressMessage(task.Id, "Comparison started");

            // The placeholder is marked InProgress, so ToPayload leaves it out of the counts and
            // averages until the run finishes. Its starting Status is "Identical".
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
            var jobId = Guid.NewGuid().ToString();
            m_TaskService.UpdateTaskJobId(task.Id, jobId);
            // Fire-and-forget: the returned Task is discarded, so exceptions from the run are not
            // seen by this method or its caller.
            _ = Task.Run(() => CreateComparison(task.Id, projectId, comparisonResult.Id, xSnapshotId, deploymentId));
            return jobId;
        }

        private const string SampleComparisonsSql = "SELECT * FROM \"Comparisons\"";
        private const string SampleComparisonModelsSql = "SELECT * FROM \"ComparisonModels\" " +
                                                         "WHERE \"ComparisonResultId\" = @sourceComparisonId";

        /// <summary>
        /// Copies one comparison picked at random from sample.db, together with its models, into
        /// the project, and returns the new ComparisonResult.
        /// </summary>
        private ComparisonResult AddSampleComparison(int projectId)
        {
            var sampleDataSource = Path.Combine(AppContext.BaseDirectory, "sample.db");

            // Unlike OpenSampleDatabase, this connection is opened without the read-only mode
            // setting.
            using var sampleConnection = new SqliteConnection($"Data Source = {sampleDataSource}");
            sampleConnection.Open();
            // Next(0, 3) gives 0, 1 or 2, the zero-based position of the row to copy. For example,
            // 1 selects the second row the reader returns.
            var randomComparison = new Random().Next(0, 3);

            var transaction = sampleConnection.BeginTransaction();

            ComparisonResult result = null;
            var sourceComparisonId = 0;
            using (var command = sampleConnection.CreateCommand())
            {
                command.CommandText = SampleComparisonsSql;
                using (var comparisonReader = command.ExecuteReader())
                {
                    var count = 0;
                    while (comparisonReader.Read())
                    {
                        // Every row is read, but only the row whose position equals the random
                        // pick is copied. The save right after gives result its Id for the models.
                        if (randomComparison == count)
                        {
                            result = new ComparisonResult
                            {
                                ProjectId = projectId,
                                XDatabaseName = "pagila",
                                YDatabaseName = "pagila",
                                CreatedAt = DateTime.UtcNow,
                                Duration = (long)comparisonReader["Duration"],
                                Status = (string)comparisonReader["Status"]
                            };

                            // The source row's own Id is kept so the second query can find the
                            // models that belonged to it in sample.db.
                            sourceComparisonId = Convert.ToInt32(comparisonReader["Id"]);
                            m_Context.Comparisons.Add(result);
                            m_Context.SaveChanges();
                        }
                        count++;
                    }
                }

                // The same command is reused. Its text is replaced and the parameter added only
                // after the first reader has been disposed, since the second query needs it
                // closed.
                command.CommandText = SampleComparisonModelsSql;
                command.Parameters.AddWithValue("@sourceComparisonId", sourceComparisonId);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each model is re-pointed at the new result's Id in place of its source
                        // comparison id. All models are saved together in the single call after
                        // the loop.
                        m_Context.ComparisonModels.Add(ReadComparisonModel(reader, result.Id));
                    }
                    m_Context.SaveChanges();
                }
            }

            transaction.Commit();
            return result;
        }

        /// <summary>
        /// sample.db is expected next to the application's binaries.
        /// </summary>
        internal static string SampleDatabasePath => Path.Combine(AppContext.BaseDirectory, "sample.db");

        /// <summary>
        /// Opens the given SQLite file read-only and returns the open connection. The caller owns
        /// it and must dispose it.
        /// </summary>
        internal static SqliteConnection OpenSampleDatabase(string path)
        {
            var builder = new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly };
            var connection = new SqliteConnection(builder.ToString());
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Copies every comparison and every comparison model from sample.db into the given
        /// project. Source ids are remapped to the ids the main database assigns.
        /// </summary>
        private void LoadSampleData(Project sampleProject, bool allComparisons)
        {
            using var sampleConnection = OpenSampleDatabase(SampleDatabasePath);

            // Maps each source comparison Id (read as long, the type SQLite integers come back as)
            // to the Id of its copy. For example, if source comparison 7 is saved as 42, models
            // with ComparisonResultId 7 are stored under 42.
            var sourceToResultIds = new Dictionary<long, int>();
            var transaction = sampleConnection.BeginTransaction();

            using (var command = sampleConnection.CreateCommand())
            {
                command.CommandText = "SELECT * FROM \"Comparisons\"";
                using (var comparisonReader = command.ExecuteReader())
                {
                    while (comparisonReader.Read())
                    {
                        var comparison = new ComparisonResult
                        {
                            ProjectId = sampleProject.ProjectId,
                            XDatabaseName = "pagila",
                            YDatabaseName = "pagila",
                            CreatedAt = DateTime.UtcNow,
                            Duration = (long)comparisonReader["Duration"],
                            Status = (string)comparisonReader["Status"]
                        };

                        m_Context.Comparisons.Add(comparison);
                        // Saving inside the loop is needed because the copy's Id must exist before
                        // it can go into the map.
                        m_Context.SaveChanges();
                        sourceToResultIds[(long)comparisonReader["Id"]] = comparison.Id;
                    }
                }

                command.CommandText = "SELECT * FROM \"ComparisonModels\"";
                using (var modelReader = command.ExecuteReader())
                {
                    while (modelReader.Read())
                    {
                        // Every model must belong to a comparison copied above. The indexer throws
                        // KeyNotFoundException for an id missing from the map.
                        var resultId = sourceToResultIds[(long)modelReader["ComparisonResultId"]];
                        m_Context.ComparisonModels.Add(ReadComparisonModel(modelReader, resultId));
                    }
                    m_Context.SaveChanges();
                }
            }

            transaction.Commit();
        }

        /// <summary>
        /// Builds a ComparisonModel from the current SQLite row and attaches it to the given result
        /// id. Text columns fall back to empty strings, and the numeric X and Y become null when
        /// the column holds DBNull.
        /// </summary>
        private static ComparisonModel ReadComparisonModel(SqliteDataReader reader, int comparisonResultId) => new()
        {
            ComparisonResultId = comparisonResultId,
            Status = Convert.ToString(reader["Status"]) ?? string.Empty,
            Name = Convert.ToString(reader["Name"]) ?? string.Empty,
            XSchema = reader["XSchema"] is DBNull ? string.Empty : Convert.ToString(reader["XSchema"]) ?? string.Empty,
            YSchema = reader["YSchema"] is DBNull ? string.Empty : Convert.ToString(reader["YSchema"]) ?? string.Empty,
            DifferenceObjectType = Convert.ToString(reader["DifferenceObjectType"]) ?? string.Empty,
            SerializedComparison = Convert.ToString(reader["SerializedComparison"]) ?? string.Empty,
            X = reader["X"] is DBNull ? null : Convert.ToUInt32(reader["X"]),
            Y = reader["Y"] is DBNull ? null : Convert.ToUInt32(reader["Y"])
        };

        /// <summary>
        /// This query is tracked, so Update and Delete can change or remove the returned entity and
        /// save it through m_Context.
        /// </summary>
        private Project FindProject(int projectId)
        {
            return m_Context.Projects.FirstOrDefault(t => t.ProjectId == projectId);
        }

        /// <summary>
        /// Builds the client view of a project with a summary of its finished comparisons. Count,
        /// two First calls, Average and two connection-name lookups each run as their own query.
        /// </summary>
        private object ToPayload(Project project)
        {
            var comparisons = m_Context.Comparisons.AsNoTracking()
                .Where(c => c.ProjectId == project.ProjectId && c.InProgress == false)
                .OrderByDescending(c => c.CreatedAt);

            var comparisonCount = comparisons.Count();
            // The payload's CreatedAt is the time of the newest finished comparison when one
            // exists, and the project's own creation time otherwise.
            DateTime createdOn = comparisonCount > 0 ? comparisons.First().CreatedAt : project.CreatedAt;
            string lastComparisonStatus = comparisonCount > 0 ? comparisons.First().Status : null;
            // Average of Duration over finished comparisons, e.g. durations 100 and 300 give 200.
            // With no comparisons it is 0, since Average would throw on an empty set.
            double durationAverage = comparisonCount > 0 ? comparisons.Average(c => c.Duration) : 0;

            return new
            {
                project.Name,
                project.IsSample,
                project.ProjectId,
                project.Description,
                ComparisonsRunCount = comparisonCount,
                CreatedAt = createdOn.ToString("o"),
                LastComparisonStatus = lastComparisonStatus,
                ComparisonDurationAverage = durationAverage,
                XConnectionId = project.XConnectionId,
                project.XDatabaseToCompare,
                project.XSchemaToCompare,
                YConnectionId = project.YConnectionId,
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
                project.MaxParallelConnections,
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
                XConnectionName = m_Context.ConnectionDetails.AsNoTracking().FirstOrDefault(c => c.Id == project.XConnectionId)?.Name ?? string.Empty,
                YConnectionName = m_Context.ConnectionDetails.AsNoTracking().FirstOrDefault(c => c.Id == project.YConnectionId)?.Name ?? string.Empty
            };
        }

        /// <summary>
        /// Null input gives null, which GetComparisons later filters out. CreatedAt is converted to
        /// server local time and written in round-trip "o" format.
        /// </summary>
        private static object ToComparisonObject(ComparisonResult c) => c == null ? null : new
        {
            c.Id,
            CreatedAt = c.CreatedAt.ToLocalTime().ToString("o"),
            c.Status,
            c.ProjectId,
            c.IsSingleSchemaComparison,
            c.XSnapshotId,
            c.XDatabaseName,
            c.XSchemaName,
            c.YSnapshotId,
            c.YDatabaseName,
            c.YSchemaName,
            c.InProgress,
            c.Duration,
            c.IsStarred,
            c.Note
        };

        /// <summary>
        /// Wraps a deployment as its id and project id plus a nested details object. isSuccessful
        /// is true only when DeploymentResult equals DeploymentStatus.Success, and CreatedOn is
        /// server local time in "o" format.
        /// </summary>
        private static object ToDeploymentObject(Deployment d) => new
        {
            d.Id,
            d.ProjectId,
            details = new
            {
                executedScript = d.ScriptText,
                isSuccessful = d.DeploymentResult == DeploymentStatus.Success,
                d.Id,
                d.ErrorMessage,
                d.TargetName,
                d.DatabaseName,
                d.NumChanges,
                CreatedOn = d.CreatedAt.ToLocalTime().ToString("o"),
                d.ProjectId,
                d.ComparisonBeforeDeployId,
                d.ReComparisonAfterDeployId
            }
        };
    }
}
