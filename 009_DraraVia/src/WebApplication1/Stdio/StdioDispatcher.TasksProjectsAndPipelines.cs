/*
 * Serves a set of stdio routes, each pairing a method and a path template with a handler for
 * tasks, projects, comparisons, deployments, pipelines, the version number or process shutdown.
 * Every handler takes services from the request's scope through ctx.Scope and reads its input
 * through the context's helpers: PathStr or PathInt for path segments, Q for query values and
 * Body<T> for the request body. The handler then calls the service synchronously and wraps the
 * result in an already-completed Task<object>. Handlers for actions that return nothing give back
 * null, and two of the project handlers query PgCompareContext directly instead of going through a
 * service.
 */
using Microsoft.Extensions.DependencyInjection;
using DraraVia.Controllers;
using DraraVia.Models;
using DraraVia.Services;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using TaskStatus = DraraVia.Models.TaskStatus;

namespace WebApplication1.Stdio
{
    public partial class StdioDispatcher
    {
        // === Tasks ===
        [StdioRoute("get", "/api/tasks/{id}")]
        public Task<object> TaskGet(DispatchContext ctx)
        {
            // The job id is passed on as a raw string, and the task status is turned into three
            // separate flags: any status other than Running, Success or Cancelled leaves all three
            // false.
            var task = ctx.Scope.GetRequiredService<ITaskService>().GetTaskByJobId(ctx.PathStr("id"));
            // progressMessages is always a one-element array that holds the task's single current
            // ProgressMessage, even when that message is null.
            return Task.FromResult<object>(new
            {
                isRunning = task.TaskStatus == TaskStatus.Running,
                isComplete = task.TaskStatus == TaskStatus.Success,
                isCancelled = task.TaskStatus == TaskStatus.Cancelled,
                errorMessage = task.ErrorMessage,
                progressMessages = new[] { task.ProgressMessage },
                numProgressUpdates = task.NumProgressUpdates,
                lastNoticeMessage = task.LastNoticeMessage,
                resourceId = task.ResourceId
            });
        }

        /// <summary>
        /// Cancellation is handed to the task service, and the caller receives a null result.
        /// </summary>
        [StdioRoute("post", "/api/tasks/{id}/cancel")]
        public Task<object> TaskCancel(DispatchContext ctx)
        {
            ctx.Scope.GetRequiredService<ITaskService>().CancelTask(ctx.PathStr("id"));
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Builds the same payload as TaskGet but sits behind a POST route, so any change to one
        /// payload shape should also be made in the other.
        /// </summary>
        [StdioRoute("post", "/api/tasks/{id}/snapshot")]
        public Task<object> TaskProgress(DispatchContext ctx)
        {
            var task = ctx.Scope.GetRequiredService<ITaskService>().GetTaskByJobId(ctx.PathStr("id"));
            return Task.FromResult<object>(new
            {
                isRunning = task.TaskStatus == TaskStatus.Running,
                isComplete = task.TaskStatus == TaskStatus.Success,
                isCancelled = task.TaskStatus == TaskStatus.Cancelled,
                errorMessage = task.ErrorMessage,
                progressMessages = new[] { task.ProgressMessage },
                numProgressUpdates = task.NumProgressUpdates,
                lastNoticeMessage = task.LastNoticeMessage,
                resourceId = task.ResourceId
            });
        }

        // === Projects ===
        [StdioRoute("get", "/api/projects")]
        public Task<object> ProjectsList(DispatchContext ctx) =>
            Task.FromResult<object>(ctx.Scope.GetRequiredService<IProjectService>().GetAll());

        [StdioRoute("post", "/api/projects/sample")]
        public Task<object> ProjectsCreateSample(DispatchContext ctx) =>
            Task.FromResult<object>(ctx.Scope.GetRequiredService<IProjectService>().CreateSample());

        [StdioRoute("get", "/api/projects/{id}/comparisons")]
        public Task<object> ProjectComparisons(DispatchContext ctx)
        {
            // Reads the database context straight from the scope instead of using a comparison
            // service.
            var db = ctx.Scope.GetRequiredService<PgCompareContext>();
            var pid = ctx.PathInt("id");
            // Only active comparisons of the given project are kept, newest first. The projection
            // sets some camelCase keys by hand (id, createdAt, xSnapshotId, ySnapshotId), while
            // the other members keep their property names as written, such as Status or
            // XDatabaseName.
            var list = db.Comparisons
                .Where(c => c.Active && c.ProjectId == pid)
                .OrderByDescending(c => c.CreatedAt)
                .Select(c => (object)new
                {
                    // createdAt is converted to local time and written in the round-trip "o"
                    // format, so it carries the local offset, for example
                    // 2024-01-02T10:00:00.0000000+01:00.
                    id = c.Id,
                    createdAt = c.CreatedAt.ToLocalTime().ToString("o"),
                    c.Status,
                    c.ProjectId,
                    c.IsSingleSchemaComparison,
                    xSnapshotId = c.XSnapshotId,
                    XDatabaseName = c.XDatabaseName,
                    XSchemaName = c.XSchemaName,
                    ySnapshotId = c.YSnapshotId,
                    YDatabaseName = c.YDatabaseName,
                    YSchemaName = c.YSchemaName,
                    c.InProgress,
                    c.Duration,
                    c.IsStarred,
                    c.Note
                })
                .ToList();
            return Task.FromResult<object>(list);
        }

        // === Deployments ===
        [StdioRoute("get", "/api/projects/{id}/deployments")]
        public Task<object> ProjectDeployments(DispatchContext ctx)
        {
            // Deployments of a project are listed with no Active filter, unlike comparisons.
            var db = ctx.Scope.GetRequiredService<PgCompareContext>();
            var pid = ctx.PathInt("id");
            // The filter and the descending CreatedAt sort are built on the query, and
            // AsEnumerable then moves to in-memory enumeration. This lets DeploymentPayload, an
            // ordinary method that also receives db, run once for each row, which is needed
            // because it cannot be part of the translated query.
            var deployments = db.Deployments
                .Where(d => d.ProjectId == pid)
                .OrderByDescending(d => d.CreatedAt)
                .AsEnumerable()
                .Select(d => DeploymentPayload(d, db))
                .ToList();
            return Task.FromResult<object>(deployments);
        }

        /// <summary>
        /// The id is read with PathInt and passed as an int, and the service's result is returned
        /// unchanged.
        /// </summary>
        [StdioRoute("get", "/api/projects/{id}")]
        public Task<object> ProjectGet(DispatchContext ctx) =>
            Task.FromResult<object>(ctx.Scope.GetRequiredService<IProjectService>().Get(ctx.PathInt("id")));

        /// <summary>
        /// The whole body is deserialized as a Project and handed to the service, whose return
        /// value becomes the response.
        /// </summary>
        [StdioRoute("post", "/api/projects")]
        public Task<object> ProjectCreate(DispatchContext ctx) =>
            Task.FromResult<object>(ctx.Scope.GetRequiredService<IProjectService>().Create(ctx.Body<Project>()));

        /// <summary>
        /// The path id and the deserialized Project body are both passed to Update.
        /// </summary>
        [StdioRoute("put", "/api/projects/{id}")]
        public Task<object> ProjectUpdate(DispatchContext ctx) =>
            Task.FromResult<object>(ctx.Scope.GetRequiredService<IProjectService>().Update(ctx.PathInt("id"), ctx.Body<Project>()));

        /// <summary>
        /// Deletion returns a null result, so the caller gets no data back.
        /// </summary>
        [StdioRoute("delete", "/api/projects/{id}")]
        public Task<object> ProjectDelete(DispatchContext ctx)
        {
            ctx.Scope.GetRequiredService<IProjectService>().Delete(ctx.PathInt("id"));
            return Task.FromResult<object>(null);
        }

        // === Pipelines ===
        [StdioRoute("get", "/api/pipelines")]
        public Task<object> PipelinesList(DispatchContext ctx) =>
            Task.FromResult<object>(ctx.Scope.GetRequiredService<IPipelineService>().GetAll());

        [StdioRoute("get", "/api/pipelines/{id}")]
        public Task<object> PipelineGet(DispatchContext ctx) =>
            Task.FromResult<object>(ctx.Scope.GetRequiredService<IPipelineService>().Get(ctx.PathInt("id")));

        [StdioRoute("post", "/api/pipelines")]
        public Task<object> PipelineCreate(DispatchContext ctx) =>
            Task.FromResult<object>(ctx.Scope.GetRequiredService<IPipelineService>().Create(ctx.Body<Pipeline>()));

        [StdioRoute("put", "/api/pipelines/{id}")]
        public Task<object> PipelineUpdate(DispatchContext ctx) =>
            Task.FromResult<object>(ctx.Scope.GetRequiredService<IPipelineService>().Update(ctx.PathInt("id"), ctx.Body<Pipeline>()));

        [StdioRoute("delete", "/api/pipelines/{id}")]
        public Task<object> PipelineDelete(DispatchContext ctx)
        {
            ctx.Scope.GetRequiredService<IPipelineService>().Delete(ctx.PathInt("id"));
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Returns whatever Duplicate produces for the given pipeline id.
        /// </summary>
        [StdioRoute("post", "/api/pipelines/{id}/duplicate")]
        public Task<object> PipelineDuplicate(DispatchContext ctx) =>
            Task.FromResult<object>(ctx.Scope.GetRequiredService<IPipelineService>().Duplicate(ctx.PathInt("id")));

        [StdioRoute("get", "/api/pipelines/{id}/runs")]
        public Task<object> PipelineRuns(DispatchContext ctx) =>
            Task.FromResult<object>(ctx.Scope.GetRequiredService<IPipelineService>().GetRuns(ctx.PathInt("id")));

        /// <summary>
        /// Clears the pipeline's stored runs and returns null.
        /// </summary>
        [StdioRoute("delete", "/api/pipelines/{id}/runs")]
        public Task<object> PipelineRunsDelete(DispatchContext ctx)
        {
            ctx.Scope.GetRequiredService<IPipelineService>().ClearRuns(ctx.PathInt("id"));
            return Task.FromResult<object>(null);
        }

        [StdioRoute("put", "/api/pipelines/{id}/stages/reorder")]
        public Task<object> PipelineStagesPatch(DispatchContext ctx)
        {
            // The body is read as a bare int array and passed to ReorderStages unchanged.
            var body = ctx.Body<int[]>();
            ctx.Scope.GetRequiredService<IPipelineService>().ReorderStages(ctx.PathInt("id"), body);
            return Task.FromResult<object>(null);
        }

        [StdioRoute("put", "/api/pipelines/{id}/stages/positions")]
        public Task<object> PipelineStagePositions(DispatchContext ctx)
        {
            // The body is deserialized as an array of StagePositionUpdate and passed on together
            // with the pipeline id.
            var body = ctx.Body<StagePositionUpdate[]>();
            ctx.Scope.GetRequiredService<IPipelineService>().UpdateStagePositions(ctx.PathInt("id"), body);
            return Task.FromResult<object>(null);
        }

        [StdioRoute("post", "/api/pipelines/{id}/stages")]
        public Task<object> PipelineStageAdd(DispatchContext ctx) =>
            Task.FromResult<object>(ctx.Scope.GetRequiredService<IPipelineService>().AddStage(ctx.PathInt("id"), ctx.Body<PipelineStage>()));

        /// <summary>
        /// Reads two path segments, the pipeline id and the stage id, and returns DeleteStage's
        /// result instead of null.
        /// </summary>
        [StdioRoute("delete", "/api/pipelines/{id}/stages/{stageId}")]
        public Task<object> PipelineStageDelete(DispatchContext ctx) =>
            Task.FromResult<object>(ctx.Scope.GetRequiredService<IPipelineService>().DeleteStage(ctx.PathInt("id"), ctx.PathInt("stageId")));

        /// <summary>
        /// This route looks a run up by its own id, not by a pipeline id.
        /// </summary>
        [StdioRoute("get", "/api/pipeline-runs/{id}")]
        public Task<object> PipelineRunGet(DispatchContext ctx) =>
            Task.FromResult<object>(ctx.Scope.GetRequiredService<IPipelineService>().GetRun(ctx.PathInt("id")));


        /// <summary>
        /// Any missing query value becomes an empty string, so the search always receives three
        /// non-null strings.
        /// </summary>
        [StdioRoute("get", "/api/comparisons/search")]
        public Task<object> ComparisonsSearch(DispatchContext ctx) =>
            Task.FromResult<object>(
                ctx.Scope.GetRequiredService<IComparisonService>()
                   .SearchDifferences(ctx.Q("q") ?? "", ctx.Q("status") ?? "", ctx.Q("type") ?? ""));


        /// <summary>
        /// A missing id defaults to "0" and is parsed as 0, while a non-numeric value makes
        /// int.Parse throw a FormatException before the service is called.
        /// </summary>
        [StdioRoute("get", "/api/comparisons/delta")]
        public Task<object> ComparisonsDelta(DispatchContext ctx) =>
            Task.FromResult<object>(
                ctx.Scope.GetRequiredService<IComparisonDeltaService>()
                   .GetDelta(int.Parse(ctx.Q("comparisonAId") ?? "0"),
                             int.Parse(ctx.Q("comparisonBId") ?? "0"),
                             int.Parse(ctx.Q("projectId") ?? "0")));

        /// <summary>
        /// The version comes from the assembly's metadata, and if the assembly has no version, the
        /// value is null.
        /// </summary>
        [StdioRoute("get", "/api/version")]
        public Task<object> TasksPing(DispatchContext ctx) =>
            Task.FromResult<object>(new { version = typeof(StdioDispatcher).Assembly.GetName().Version?.ToString() });

        [StdioRoute("post", "/api/internal/kill")]
        public Task<object> TasksKill(DispatchContext ctx)
        {
            // Kill ends the current process at once, so the return below is not expected to run
            // and the caller gets no reply.
            Process.GetCurrentProcess().Kill();
            return Task.FromResult<object>(null);
        }
    }
}
