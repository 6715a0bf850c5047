/*
 * Handles the dispatcher endpoints for ad-hoc comparisons, scripts folders, snapshots,
 * deployments, data comparisons and draft scripts, plus small payload and CSV helpers. Most
 * endpoints that start work follow one path: they resolve services from the request scope, check
 * the body or path id, and create a task record. They then hand the work to BackgroundJob with the
 * root provider, so the job resolves its own scoped services, store the returned job id on the
 * task, and return an href built from that job id. The jobs report progress, notices and
 * cancellation through the task id and write their outcome back onto that task. Draft rendering
 * instead goes through a cache keyed by comparison id and direction when IsCacheableDraft allows
 * it.
 */
namespace WebApplication1.Stdio;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using DraraVia.Controllers;
using DraraVia.Models;
using DraraVia.Services;
using Utils;
using Models = DraraVia.Models;

public partial class StdioDispatcher
{
    /// <summary>
    /// Starts an ad-hoc comparison. The submitted options are persisted on a new
    /// <see cref="DraraVia.Models.ComparisonResult"/> row and the comparison runs in the background.
    /// </summary>
    private Task<object?> ComparisonCreate(DispatchContext ctx)
    {
        var context = ctx.Scope.GetRequiredService<PgCompareContext>();
        var taskService = ctx.Scope.GetRequiredService<ITaskService>();

        var opts = ctx.Body<NewComparisonOptions>();
        // A side whose source type is "file" needs no connection id, but any other source type,
        // including a missing one, does. A null body also fails this check before any task is
        // created.
        bool isFileX = opts?.XSourceType == "file";
        bool isFileY = opts?.YSourceType == "file";
        if (opts is null || (!isFileX && opts.XConnectionId is null) || (!isFileY && opts.YConnectionId is null))
        {
            throw new InvalidOperationException("Both a source and a target connection (or SQL file) are required.");
        }

        // This is reached only with a non-null body, and a path that is empty or only whitespace
        // counts as missing.
        if ((isFileX && string.IsNullOrWhiteSpace(opts.XFilePath)) || (isFileY && string.IsNullOrWhiteSpace(opts.YFilePath)))
        {
            throw new InvalidOperationException("A SQL file path is required for a file source.");
        }

        // The task exists before the comparison row so the caller has something to poll, and its
        // resource type marks what ResourceId will point to.
        var task = taskService.CreateTask();
        task.ResourceType = ResourceType.Comparison;
        taskService.AddProgressMessage(task.Id, "Comparison started");

        DraraVia.Services.AdHocComparisonSweeper.Sweep(context, null);

        // The row starts as Status "Identical" with InProgress set, and it keeps the whole
        // submission as JSON alongside the result.
        var newResult = new ComparisonResult
        {
            CreatedAt = DateTime.UtcNow,
            ProjectId = null,
            Status = "Identical",
            InProgress = true,
            ComparisonOptions = Newtonsoft.Json.JsonConvert.SerializeObject(opts),
        };
        // Saving here, before the job is queued, gives newResult.Id its generated key, which the
        // task link and the job both depend on.
        context.Comparisons.Add(newResult);
        context.SaveChanges();

        // Link this task to its ComparisonResult.
        task.ResourceId = newResult.Id;

        // Capture the inputs before the background job runs.
        int taskId = task.Id;
        int resultId = newResult.Id;
        // A file side has no connection, so 0 is passed in its place. The null-forgiving access
        // runs only for a non-file side, which the first check already proved non-null.
        int xConn = isFileX ? 0 : opts.XConnectionId!.Value;
        int yConn = isFileY ? 0 : opts.YConnectionId!.Value;
        // Missing database and schema names are passed to the job as empty strings.
        string xDb = opts.XDatabase ?? string.Empty;
        string yDb = opts.YDatabase ?? string.Empty;
        string xSchema = opts.XSchema ?? string.Empty;
        string ySchema = opts.YSchema ?? string.Empty;

        var licence = ctx.Scope.GetRequiredService<ILicenceService>();
        // The licence is read once, on the request, and the same free-tier flag shapes both option
        // sets before the job starts.
        bool isFree = FreeTier.RestrictsOptions(licence);
        var comparisonOptions = opts.ToComparisonOptions(isFree);
        var snapshotOptions = opts.ToSnapshotOptions(isFree);

        // The job resolves the orchestration service from its own scope, and the file source types
        // and paths go through unchanged.
        var jobId = BackgroundJob(_sp, async scope =>
        {
            var orchestration = scope.GetRequiredService<DraraVia.Services.IComparisonOrchestrationService>();
            await orchestration.RunAdHocAsync(taskId, resultId, xConn, xDb, xSchema, yConn, yDb, ySchema,
                comparisonOptions, snapshotOptions, 0, null,
                opts.XSourceType, opts.XFilePath, opts.YSourceType, opts.YFilePath);
        });
        taskService.UpdateTaskJobId(task.Id, jobId);
        // The new comparison id is returned next to the task href, so the caller can open the
        // result row at once.
        return Task.FromResult<object>(new { TaskHref = $"/api/tasks/{jobId}", ComparisonResultId = resultId });
    }

    /// <summary>
    /// Extracts the catalog script files from the connection, then records them as a
    /// <see cref="DraraVia.Models.ScriptsFolder"/>.
    /// </summary>
    private Task<object?> ConnectionCreateScriptsFolder(DispatchContext ctx)
    {
        var context = ctx.Scope.GetRequiredService<PgCompareContext>();
        var taskService = ctx.Scope.GetRequiredService<ITaskService>();

        var opts = ctx.Body<FolderOptions>();
        var connectionId = ctx.PathInt("id");
        var connectionDetails = context.ConnectionDetails.FirstOrDefault(c => c.Id == connectionId);

        var task = taskService.CreateTask();
        task.ResourceType = ResourceType.ScriptsFolder;
        taskService.AddProgressMessage(task.Id, "Creating scripts folder");

        // Inside the job, the outer taskService is shadowed by one from the job's scope, so
        // progress and status writes use that scope and not the request's.
        var jobId = BackgroundJob(_sp, scope =>
        {
            var taskService = scope.GetRequiredService<ITaskService>();
            var sentry = scope.GetRequiredService<ISentryLogger>();
            try
            {
                var creator = scope.GetRequiredService<IScriptsFolderCreator>();
                var scriptsFolderService = scope.GetRequiredService<IScriptsFolderService>();

                // Progress messages are appended to the task, and the creator polls the task
                // status to find out whether it was cancelled.
                var created = creator.CreateScriptsFolder(connectionDetails!, opts!.Directory,
                    msg => taskService.AddProgressMessage(task.Id, msg),
                    () => taskService.GetTaskById(task.Id).TaskStatus == Models.TaskStatus.Cancelled);

                // The task is read again after creation. If it was cancelled meanwhile, no folder
                // record is added and the status stays as it was.
                var t = taskService.GetTaskById(task.Id);
                if (t.TaskStatus != Models.TaskStatus.Cancelled)
                {
                    // AddScriptsFolder returns the id of the new record, which becomes the task's
                    // resource.
                    t.ResourceId = scriptsFolderService.AddScriptsFolder(created.Directory);
                    t.TaskStatus = Models.TaskStatus.Success;
                    taskService.AddProgressMessage(task.Id, "Scripts folder created");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a null body, is logged, added as a progress
                // message and marks the task Fail.
                sentry.LogException(ex);
                taskService.AddProgressMessage(task.Id, "Creating scripts folder failed: " + ex.Message);
                var t = taskService.GetTaskById(task.Id);
                t.TaskStatus = Models.TaskStatus.Fail;
            }
            return Task.CompletedTask;
        });
        taskService.UpdateTaskJobId(task.Id, jobId);
        return Task.FromResult<object>(new { TaskHref = $"/api/tasks/{jobId}" });
    }

    /// <summary>
    /// Takes a snapshot of the connection's database, then records it.
    /// </summary>
    private Task<object?> SnapshotCreate(DispatchContext ctx)
    {
        var context = ctx.Scope.GetRequiredService<PgCompareContext>();
        var taskService = ctx.Scope.GetRequiredService<ITaskService>();

        // A missing body or an unknown connection id fails the request before any task exists.
        var opts = ctx.Body<NewSnapshotOptions>() ?? throw new InvalidOperationException("Bad request");
        var id = opts.ConnectionDetailsId;
        var connectionDetails = context.ConnectionDetails.FirstOrDefault(c => c.Id == id) ?? throw new InvalidOperationException("Connection not found");

        var task = taskService.CreateTask();
        task.ResourceType = ResourceType.Snapshot;

        var capturedConnection = connectionDetails;
        var capturedOpts = opts;
        var jobId = BackgroundJob(_sp, scope =>
        {
            var snapshotter = scope.GetRequiredService<DraraVia.Services.ISnapshotter>();
            var dbCreator = scope.GetRequiredService<IDbContextCreator>();
            // The job builds its own database context through the creator and does not use the
            // request's context.
            var innerContext = dbCreator.Create();
            var sentry = scope.GetRequiredService<ISentryLogger>();
            var inner = scope.GetRequiredService<ITaskService>();
            try
            {
                // The capture always uses default SnapshotOptions, so the submission supplies only
                // the record's name.
                var snap = snapshotter.TakeSnapshot(capturedConnection, new Comparison.Comparers.SnapshotOptions(), null, null, null, null);

                // Without a submitted name, the record is named after the connection and its
                // database; for example, connection "prod" on database "app" gives "prod/app".
                var model = new Models.Snapshot
                {
                    Catalog = snap,
                    ConnectionDetailsId = capturedConnection.Id,
                    CreatedAt = DateTime.UtcNow,
                    Name = capturedOpts.Name ?? $"{capturedConnection.Name}/{capturedConnection.Database}",
                    Active = true
                };
                innerContext.Snapshots.Add(model);
                innerContext.SaveChanges();
                // The task is marked Success with the saved snapshot's id, and no cancellation
                // check is made in this job.
                var t = inner.GetTaskById(task.Id);
                t.ResourceId = model.Id;
                t.TaskStatus = Models.TaskStatus.Success;
            }
            catch (Exception ex)
            {
                // Failures are logged and the message is stored on the task's ErrorMessage, not
                // added as a progress message.
                sentry.LogException(ex);
                var t = inner.GetTaskById(task.Id);
                t.TaskStatus = Models.TaskStatus.Fail;
                t.ErrorMessage = ex.Message;
            }
            return Task.CompletedTask;
        });
        taskService.UpdateTaskJobId(task.Id, jobId);
        return Task.FromResult<object>(new { TaskHref = $"/api/tasks/{jobId}" });
    }

    /// <summary>
    /// Runs a new comparison against the persisted submission.
    /// </summary>
    private Task<object?> ComparisonRecompare(DispatchContext ctx)
    {
        var context = ctx.Scope.GetRequiredService<PgCompareContext>();
        var id = ctx.PathInt("id");
        var sourceComparison = context.Comparisons.FirstOrDefault(c => c.Id == id);

        if (sourceComparison is null)
        {
            throw new InvalidOperationException("The original comparison is no longer available.");
        }

        // Only an existing comparison row can be re-run. Queuing is left to EnqueueAdHocRecompare,
        // with null for the deployment.
        return Task.FromResult<object>(EnqueueAdHocRecompare(ctx, sourceComparison, null));
    }

    /// <summary>
    /// Re-runs the comparison a deployment was made from.
    /// </summary>
    private Task<object?> DeploymentRecompare(DispatchContext ctx)
    {
        var context = ctx.Scope.GetRequiredService<PgCompareContext>();
        var deploymentId = ctx.PathInt("id");
        var deployment = context.Deployments.FirstOrDefault(d => d.Id == deploymentId);
        if (deployment is null)
        {
            throw new InvalidOperationException("Deployment not found.");
        }

        // A deployment points to the comparison it was made from through ComparisonBeforeDeployId,
        // and if that row is gone the re-run is refused.
        var priorComparison = context.Comparisons.FirstOrDefault(c => c.Id == deployment.ComparisonBeforeDeployId);
        if (priorComparison is null)
        {
            throw new InvalidOperationException("The original comparison is no longer available.");
        }

        // The deployment id is passed on here, whereas the plain recompare passes null.
        return Task.FromResult<object>(EnqueueAdHocRecompare(ctx, priorComparison, deploymentId));
    }

    /// <summary>
    /// Runs a background deployment and records the result.
    /// </summary>
    private Task<object?> DeploymentCreate(DispatchContext ctx)
    {
        // The body is not checked on the request, so any problem with it shows up inside the job
        // and ends up on the task.
        var opts = ctx.Body<NewDeploymentOptions>()!;
        var taskService = ctx.Scope.GetRequiredService<ITaskService>();
        var task = taskService.CreateTask();
        task.ResourceType = ResourceType.Deployment;

        var jobId = BackgroundJob(_sp, (serviceProviderScope) =>
        {
            try
            {
                var deployer = serviceProviderScope.GetRequiredService<DraraVia.Controllers.IDeployer>();
                var context = serviceProviderScope.GetRequiredService<IDbContextCreator>().Create();
                var drafts = serviceProviderScope.GetRequiredService<IDraftScriptService>();
                var taskService = serviceProviderScope.GetRequiredService<ITaskService>();
                var sentry = serviceProviderScope.GetRequiredService<ISentryLogger>();

                var connectionDetails = context.ConnectionDetails.FirstOrDefault(c => c.Id == opts.ConnectionDetailsId)!;

                // Without a project id no project is looked up, so the database name must come
                // from the comparison below.
                var project = opts.ProjectId.HasValue
                    ? context.Projects.FirstOrDefault(p => p.ProjectId == opts.ProjectId.Value)
                    : null;

                // Pre-/post-deploy scripts are dropped for the free tier.
                var licenceService = serviceProviderScope.GetRequiredService<ILicenceService>();
                if (FreeTier.RestrictsOptions(licenceService))
                {
                    // These lines change opts itself, so the stored script text assembled later
                    // also leaves the scripts out.
                    opts.PreDeployScript = null;
                    opts.PostDeployScript = null;
                }

                // The script that gets deployed is the rendered draft for DraftId. IncludedChanges
                // is only recorded, comma-joined; for example, [3, 7] becomes "3,7" and a missing
                // list becomes "".
                var formattedScript = drafts.GetDraft(opts.DraftId);

                var scriptResult = new ScriptResult
                {
                    ComparisonId = opts.ComparisonResultId,
                    IncludedChanges = string.Join(",", opts.IncludedChanges ?? new List<int>()),
                    FormattedScript = formattedScript,
                    CreatedAt = DateTime.UtcNow,
                    ProjectId = opts.ProjectId ?? 0,
                };

                // DeployingToY targets the project's Y database name, and any other direction uses
                // the X one.
                var databaseName = opts.Direction == ScriptPlanning.ScriptingDirection.DeployingToY
                    ? project?.YDatabaseToCompare
                    : project?.XDatabaseToCompare;

                // Without a database name on the project, fall back to the one recorded on the comparison.
                if (string.IsNullOrWhiteSpace(databaseName))
                {
                    var comparison = context.Comparisons.FirstOrDefault(c => c.Id == opts.ComparisonResultId);
                    databaseName = opts.Direction == ScriptPlanning.ScriptingDirection.DeployingToY
                        ? comparison?.YDatabaseName
                        : comparison?.XDatabaseName;
                }

                // An empty string is passed when neither the project nor the comparison gives a
                // name. The record below keeps result.DatabaseName, not this value.
                var result = deployer.Deploy(scriptResult, connectionDetails, databaseName ?? "",
                    msg => taskService.AddProgressMessage(task.Id, msg),
                    () => taskService.GetTaskById(task.Id).TaskStatus == Models.TaskStatus.Cancelled,
                    opts.PreDeployScript, opts.PostDeployScript,
                    notice => taskService.AddNoticeMessage(task.Id, notice));

                // A cancelled deployment writes no record and leaves the task untouched here.
                if (result.DeploymentStatus == Models.DeploymentStatus.Cancelled)
                {
                    return Task.CompletedTask;
                }

                // The stored text is built as a timestamp header, an optional pre-deploy section,
                // the draft's script text, and then an optional post-deploy section. A blank pre-
                // or post-deploy script adds nothing.
                var fullScript = $"-- Deployed by PostgresCompare on {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC\n\n";

                if (!string.IsNullOrWhiteSpace(opts.PreDeployScript))
                {
                    fullScript += "-- PRE-DEPLOY\n" + opts.PreDeployScript + "\n\n";
                }

                fullScript += scriptResult.GetScriptText();

                if (!string.IsNullOrWhiteSpace(opts.PostDeployScript))
                {
                    fullScript += "\n\n-- POST-DEPLOY\n" + opts.PostDeployScript;
                }

                // NumChanges comes from the script result, and TargetName copies the connection's
                // name as it is at deploy time.
                var deployment = new Models.Deployment
                {
                    ProjectId = opts.ProjectId,
                    ConnectionDetailsId = connectionDetails.Id,
                    DeploymentResult = result.DeploymentStatus,
                    ErrorMessage = result.ErrorMessage,
                    ScriptText = fullScript,
                    TargetName = connectionDetails.Name,
                    DatabaseName = result.DatabaseName,
                    NumChanges = scriptResult.NumChanges(),
                    CreatedAt = DateTime.UtcNow,
                    ComparisonBeforeDeployId = opts.ComparisonResultId,
                };

                // The deployment is saved first so deployment.Id exists before it becomes the
                // task's resource.
                context.Deployments.Add(deployment);
                context.SaveChanges();
                sentry.Log("Deployment created");

                var t = taskService.GetTaskById(task.Id);
                t.ResourceId = deployment.Id;
                // A Cancelled result has already returned, so every status other than Fail marks
                // the task Success.
                t.TaskStatus = deployment.DeploymentResult == Models.DeploymentStatus.Fail ? Models.TaskStatus.Fail : Models.TaskStatus.Success;
                t.ErrorMessage = deployment.ErrorMessage;
            }
            catch (Exception ex)
            {
                // The task was created before the job (so the endpoint can return it immediately),
                // so any failure here must land on that task record; nothing else awaits this Task.
                using var ctx = _sp.CreateScope();
                // A fresh scope from the root provider is used because the services resolved
                // inside the try are out of reach here.
                var t = ctx.ServiceProvider.GetRequiredService<ITaskService>().GetTaskById(task.Id);
                t.TaskStatus = Models.TaskStatus.Fail;
                t.ErrorMessage = ex.Message;
                Console.Error.WriteLine($"[stdio] deployment failed: {ex}");
            }

            return Task.CompletedTask;
        });
        taskService.UpdateTaskJobId(task.Id, jobId);
        return Task.FromResult<object>(new { TaskHref = $"/api/tasks/{jobId}" });
    }

    /// <summary>
    /// Runs a deployment's stored script again on its target (after the target was mended) and records the
    /// new result on the deployment.
    /// </summary>
    private Task<object?> DeploymentRetry(DispatchContext ctx)
    {
        var context = ctx.Scope.GetRequiredService<PgCompareContext>();
        var deploymentId = ctx.PathInt("id");
        // Existence is checked on the request so an unknown id fails immediately. The task is
        // linked to the existing deployment before the job runs.
        if (!context.Deployments.Any(d => d.Id == deploymentId))
        {
            throw new InvalidOperationException("Deployment not found.");
        }

        var taskService = ctx.Scope.GetRequiredService<ITaskService>();
        var task = taskService.CreateTask();
        task.ResourceType = ResourceType.Deployment;
        task.ResourceId = deploymentId;

        var jobId = BackgroundJob(_sp, (serviceProviderScope) =>
        {
            try
            {
                var deployer = serviceProviderScope.GetRequiredService<DraraVia.Controllers.IDeployer>();
                var context = serviceProviderScope.GetRequiredService<IDbContextCreator>().Create();
                var taskService = serviceProviderScope.GetRequiredService<ITaskService>();

                // First is used because the row was checked on the request, and if it has been
                // removed since, the throw is recorded by the catch below.
                var deployment = context.Deployments.First(d => d.Id == deploymentId);
                var connectionDetails = context.ConnectionDetails.FirstOrDefault(c => c.Id == deployment.ConnectionDetailsId)
                    ?? throw new InvalidOperationException("Connection not found");

                // The stored script is run as it was recorded (its pre-/post-deploy scripts in it).
                var formattedScript = new Scripting.Formatting.FormattedScript();
                // The whole stored text goes in as a single formatted statement, which is why the
                // pre- and post-deploy arguments below are null.
                formattedScript.FormattedStatements.Add(new Scripting.Formatting.FormattedStatement { Text = deployment.ScriptText });
                // A replayed script has no change list, so IncludedChanges is set to the fixed
                // string "0".
                var scriptResult = new ScriptResult
                {
                    ComparisonId = deployment.ComparisonBeforeDeployId,
                    IncludedChanges = "0",
                    FormattedScript = formattedScript,
                    CreatedAt = DateTime.UtcNow,
                    ProjectId = deployment.ProjectId ?? 0,
                };

                var result = deployer.Deploy(scriptResult, connectionDetails, deployment.DatabaseName ?? "",
                    msg => taskService.AddProgressMessage(task.Id, msg),
                    () => taskService.GetTaskById(task.Id).TaskStatus == Models.TaskStatus.Cancelled,
                    null, null,
                    notice => taskService.AddNoticeMessage(task.Id, notice));

                if (result.DeploymentStatus == Models.DeploymentStatus.Cancelled)
                {
                    return Task.CompletedTask;
                }

                // The existing row is updated in place, which overwrites the earlier outcome.
                // CreatedAt moves to now, and the old database name is kept when the deployer
                // returns none.
                deployment.DeploymentResult = result.DeploymentStatus;
                deployment.ErrorMessage = result.ErrorMessage;
                deployment.DatabaseName = result.DatabaseName ?? deployment.DatabaseName;
                deployment.CreatedAt = DateTime.UtcNow;
                context.SaveChanges();

                var t = taskService.GetTaskById(task.Id);
                t.TaskStatus = deployment.DeploymentResult == Models.DeploymentStatus.Fail ? Models.TaskStatus.Fail : Models.TaskStatus.Success;
                t.ErrorMessage = deployment.ErrorMessage;
            }
            catch (Exception ex)
            {
                using var ctx = _sp.CreateScope();
                // The services resolved inside the try are out of reach here, so a new scope from
                // the root provider marks the task Fail.
                var t = ctx.ServiceProvider.GetRequiredService<ITaskService>().GetTaskById(task.Id);
                t.TaskStatus = Models.TaskStatus.Fail;
                t.ErrorMessage = ex.Message;
                Console.Error.WriteLine($"[stdio] deployment retry failed: {ex}");
            }

            return Task.CompletedTask;
        });
        taskService.UpdateTaskJobId(task.Id, jobId);
        return Task.FromResult<object>(new { TaskHref = $"/api/tasks/{jobId}" });
    }

    /// <summary>
    /// Renders a draft deployment script (cached for the common case).
    /// </summary>
    private async Task<object?> ScriptDraft(DispatchContext ctx)
    {
        var draftScriptOptions = ctx.Body<DraftScriptOptions>();
        // Only drafts that IsCacheableDraft accepts are cached, keyed by comparison id and
        // direction as an int. Every other draft is built on the request's scope on each call.
        if (IsCacheableDraft(draftScriptOptions))
        {
            var cache = ctx.Scope.GetRequiredService<IDraftScriptCacheService>();
            return await cache.GetOrCreate(draftScriptOptions.ComparisonResultId, (int)draftScriptOptions.Direction,
                () =>
                {
                    // The factory builds in a new scope from the root provider rather than
                    // ctx.Scope.
                    using var ctx = _sp.CreateScope();
                    return BuildDraft(ctx.ServiceProvider, draftScriptOptions);
                });
        }
        return BuildDraft(ctx.Scope, draftScriptOptions);
    }

    /// <summary>
    /// Fire-and-forget: renders and caches the draft so a later request is a cache hit.
    /// Always returns immediately.
    /// </summary>
    private Task<object?> ScriptDraftPrewarm(DispatchContext ctx)
    {
        var draftScriptOptions = ctx.Body<DraftScriptOptions>();
        if (IsCacheableDraft(draftScriptOptions))
        {
            var cache = ctx.Scope.GetRequiredService<IDraftScriptCacheService>();
            // Deliberately not awaited.
            _ = cache.GetOrCreate(draftScriptOptions.ComparisonResultId, (int)draftScriptOptions.Direction,
                () =>
                {
                    // The render is not awaited and can outlive this request, so it opens its own
                    // scope from the root provider instead of using ctx.Scope.
                    using var ctx = _sp.CreateScope();
                    return BuildDraft(ctx.ServiceProvider, draftScriptOptions);
                });
        }
        // Started is true even when the draft was not cacheable and nothing was started.
        return Task.FromResult<object>(new { Started = true });
    }

    /// <summary>
    /// Creates a background task that runs a data comparison for the project.
    /// </summary>
    private Task<object?> DataProjectCompare(DispatchContext ctx)
    {
        var context = ctx.Scope.GetRequiredService<PgCompareContext>();
        var taskService = ctx.Scope.GetRequiredService<ITaskService>();

        var projectId = ctx.PathInt("id");

        var opts = ctx.Body<DataComparableOptions>()!;
        var task = taskService.CreateTask();
        task.ResourceType = ResourceType.DataComparison;
        taskService.AddProgressMessage(task.Id, "Data comparison started");

        // The job receives only the task id, the project id and the unchecked options, and hands
        // all three to RunDataComparison.
        var jobId = BackgroundJob(_sp, scope => RunDataComparison(scope, task.Id, projectId, opts));
        taskService.UpdateTaskJobId(task.Id, jobId);
        return Task.FromResult<object>(new { TaskHref = $"/api/tasks/{jobId}" });
    }

    /// <summary>
    /// Builds the summary shape of a comparison row, or null when there is no row. createdAt uses
    /// the "g" pattern, the current culture's short date and short time.
    /// </summary>
    internal static object? ComparisonResultPayload(ComparisonResult? c)
    {
        return c is null ? null : new
        {
            id = c.Id,
            createdAt = c.CreatedAt.ToString("g"),
            status = c.Status,
            projectId = c.ProjectId,
            xSnapshotId = c.XSnapshotId,
            ySnapshotId = c.YSnapshotId,
            inProgress = c.InProgress,
        };
    }

    /// <summary>
    /// Maps "Only in X" / "Only in Y" to "New" / "Dropped".
    /// </summary>
    internal static string MapTableDiffValue(string? s)
    {
        // Any other value, including null, is returned unchanged.
        return s switch
        {
            "Only in X" => "New",
            "Only in Y" => "Dropped",
            _ => s!
        };
    }

    /// <summary>
    /// Escapes one CSV field. A value with a comma, quote or newline is wrapped in quotes with each
    /// quote doubled; for example, a"b,c becomes "a""b,c".
    /// </summary>
    internal static string? CsvField(string? s)
    {
        // Null maps to an empty field, so the result is never null despite the nullable return
        // type.
        if (s is null) return "";
        // Only quote the fields that actually need it (RFC 4180).
        return (s.Contains(',') || s.Contains('"') || s.Contains('\n'))
            ? "\"" + s.Replace("\"", "\"\"") + "\""
            : s;
    }
}
