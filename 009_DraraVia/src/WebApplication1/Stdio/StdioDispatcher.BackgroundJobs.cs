/*
 * Queues long-running comparison work for the stdio dispatcher and returns task-polling paths to
 * the caller. Pipeline runs load a pipeline, turn its stages into an ordered list of X/Y edges,
 * and record a PipelineRun holding JSON snapshots of those stages and edges. Each edge then goes
 * through EnqueueSinglePipelineStep, which creates a task, an in-progress ComparisonResult and a
 * PipelineRunStep row before handing a closure to BackgroundJob. Recompare and project comparisons
 * follow the same order: task, stub result saved for its Id, captured values, job, then
 * UpdateTaskJobId.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using DraraVia.Controllers;
using DraraVia.Models;
using DraraVia.Services;

namespace WebApplication1.Stdio;

public partial class StdioDispatcher
{
    // ── background job helpers ──────────────────────────────────────────────────────

    /// <summary>
    /// Pipeline Run relaunch. Creates the PipelineRun,
    /// then launches the edge comparisons as background jobs and returns
    /// their deterministic messages. Parity with
    /// PipelinesController.EnqueuePipelineBackground.
    /// </summary>
    private object EnqueuePipelineBackground(DispatchContext ctx, int pipelineId)
    {
        // The stages (with their connections) and comparisons are eager-loaded because edge
        // resolution and the serializers read them without further queries.
        var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();
        var pipeline = db.Pipelines
            .Include(p => p.Stages).ThenInclude(s => s.ConnectionDetails)
            .Include(p => p.Comparisons)
            .FirstOrDefault(p => p.PipelineId == pipelineId);
        if (pipeline == null) throw new InvalidOperationException("Pipeline not found");

        // Stages are sorted by Order so the fallback chain, the stage snapshot and the position
        // indices all share one sequence.
        var orderedStages = pipeline.Stages.OrderBy(s => s.Order).ToList();
        var edges = ResolvePipelineEdges(pipeline, orderedStages);
        // A pipeline with no usable comparisons and fewer than two stages yields no edges, so it
        // is rejected before any run row is written.
        if (edges.Count == 0)
            throw new InvalidOperationException("Pipeline needs at least one comparison");

        var run = new PipelineRun
        {
            PipelineId = pipelineId,
            CreatedAt = DateTime.UtcNow,
            Status = "InProgress",
            SerializedStages = SerializePipelineStages(orderedStages),
            SerializedComparisons = SerializePipelineComparisons(orderedStages, edges)
        };
        // The run is saved first so that run.PipelineRunId is populated before the steps reference
        // it.
        db.PipelineRuns.Add(run);
        db.SaveChanges();

        var jobIds = new List<string>();
        // The loop index becomes each step's StepIndex, matching the edge order from
        // ResolvePipelineEdges; one job is queued per edge.
        for (int i = 0; i < edges.Count; i++)
        {
            var jobId = EnqueueSinglePipelineStep(ctx, pipeline, run.PipelineRunId,
                edges[i].XStage, edges[i].YStage, i);
            jobIds.Add(jobId);
        }

        return new { pipelineRunId = run.PipelineRunId, jobIds };
    }

    /// <summary>
    /// PipelinesController.ResolveEdges — the explicit DAG edges, or a linear
    /// chain over the ordered stages when the pipeline has no comparisons.
    /// </summary>
    private static List<(PipelineStage XStage, PipelineStage YStage)> ResolvePipelineEdges(
        Pipeline pipeline, List<PipelineStage> orderedStages)
    {
        // ToDictionary throws if two stages share a PipelineStageId.
        var stageById = orderedStages.ToDictionary(s => s.PipelineStageId);
        // Comparisons whose X or Y stage is not among this pipeline's stages are dropped silently,
        // and a null collection counts as empty.
        var edges = (pipeline.Comparisons ?? new List<PipelineComparison>())
            .Where(c => stageById.ContainsKey(c.XStageId) && stageById.ContainsKey(c.YStageId))
            .OrderBy(c => c.Order)
            .Select(c => (XStage: stageById[c.XStageId], YStage: stageById[c.YStageId]))
            .ToList();
        // Fallback when no explicit edge survives: adjacent ordered stages are chained, e.g.
        // stages A, B, C give (A,B) and (B,C). A single stage gives no edges.
        if (edges.Count == 0)
        {
            for (int i = 0; i < orderedStages.Count - 1; i++)
                edges.Add((orderedStages[i], orderedStages[i + 1]));
        }

        return edges;
    }

    /// <summary>PipelinesController.SerializePipelineStages.</summary>
    private static string SerializePipelineStages(List<PipelineStage> stages)
    {
        // ConnectionDetails may be unloaded or null, in which case connectionName is serialized as
        // null.
        var serialized = stages.Select(s => new
        {
            pipelineStageId = s.PipelineStageId,
            label = s.Label,
            order = s.Order,
            databaseName = s.DatabaseName,
            schemaName = s.SchemaName,
            connectionDetailsId = s.ConnectionDetailsId,
            connectionName = s.ConnectionDetails?.Name,
            canvasX = s.CanvasX,
            canvasY = s.CanvasY
        });
        return JsonSerializer.Serialize(serialized);
    }

    /// <summary>PipelinesController.SerializePipelineComparisons.</summary>
    private static string SerializePipelineComparisons(
        List<PipelineStage> stages, List<(PipelineStage XStage, PipelineStage YStage)> edges)
    {
        // Maps each stage id to its index in the ordered list; for ids 7, 3, 9 in that order, an
        // edge (3, 9) is stored as xPosition 1, yPosition 2.
        var posByStageId = new Dictionary<int, int>();
        for (int i = 0; i < stages.Count; i++)
            posByStageId[stages[i].PipelineStageId] = i;

        // A stage id missing from the map is written as -1. order is the edge's position in the
        // list (0, 1, 2…) rather than the comparison's stored Order value.
        var serialized = edges.Select((e, i) => new
        {
            xPosition = posByStageId.TryGetValue(e.XStage.PipelineStageId, out var x) ? x : -1,
            yPosition = posByStageId.TryGetValue(e.YStage.PipelineStageId, out var y) ? y : -1,
            order = i,
            expectedDifferences = (string?)null
        });
        return JsonSerializer.Serialize(serialized);
    }

    /// <summary>
    /// Pipeline Run step rerun/refresh. Relaunches one edge
    /// comparison: refresh re-enqueues the stored edge; rerun launches the
    /// edited X/Y. Parity with PipelinesController.EnqueuePipelineStepBackground.
    /// </summary>
    private object EnqueuePipelineStepBackground(DispatchContext ctx, int pipelineId, int stepIndex)
    {
        var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();
        var pipeline = db.Pipelines
            .Include(p => p.Stages).ThenInclude(s => s.ConnectionDetails)
            .Include(p => p.Comparisons)
            .FirstOrDefault(p => p.PipelineId == pipelineId);
        if (pipeline == null) throw new InvalidOperationException("Pipeline not found");

        var orderedStages = pipeline.Stages.OrderBy(s => s.Order).ToList();
        var edges = ResolvePipelineEdges(pipeline, orderedStages);
        // The index is checked against the freshly resolved edges, so it refers to the pipeline's
        // current edges.
        if (stepIndex < 0 || stepIndex >= edges.Count)
            throw new InvalidOperationException("Invalid step index");

        // The newest run for the pipeline, by CreatedAt, is reused. A new run is created only when
        // the pipeline has never been run.
        var run = db.PipelineRuns
            .Where(r => r.PipelineId == pipelineId)
            .OrderByDescending(r => r.CreatedAt)
            .FirstOrDefault();
        if (run == null)
        {
            run = new PipelineRun
            {
                PipelineId = pipelineId,
                CreatedAt = DateTime.UtcNow,
                Status = "InProgress",
                SerializedStages = SerializePipelineStages(orderedStages),
                SerializedComparisons = SerializePipelineComparisons(orderedStages, edges)
            };
            db.PipelineRuns.Add(run);
            db.SaveChanges();
        }
        else
        {
            run.Status = "InProgress";
            // Existing snapshots are left untouched, so a reused run keeps the stages and edges it
            // was first recorded with; they are only filled in when absent.
            if (run.SerializedStages == null)
                run.SerializedStages = SerializePipelineStages(orderedStages);
            if (run.SerializedComparisons == null)
                run.SerializedComparisons = SerializePipelineComparisons(orderedStages, edges);
            db.SaveChanges();
        }

        // Only the chosen edge is queued; the other steps of the run are not touched.
        var jobId = EnqueueSinglePipelineStep(ctx, pipeline, run.PipelineRunId,
            edges[stepIndex].XStage, edges[stepIndex].YStage, stepIndex);
        return new { pipelineRunId = run.PipelineRunId, jobId };
    }

    /// <summary>
    /// Create a comparison stub, persist/resume the PipelineRunStep, and
    /// launch the single background job — the per-iteration body shared by
    /// EnqueuePipelineBackground and EnqueuePipelineStepBackground. Returns
    /// the deterministic job message ("/api/tasks/{jobId}").
    /// </summary>
    private string EnqueueSinglePipelineStep(DispatchContext ctx, Pipeline pipeline, int runId,
        PipelineStage xStage, PipelineStage yStage, int stepIndex)
    {
        var taskService = ctx.Scope.GetRequiredService<ITaskService>();
        var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();
        // The task exists before the job, so the polling path can be returned as soon as the job
        // id is attached.
        var task = taskService.CreateTask();
        task.ResourceType = ResourceType.Comparison;
        taskService.AddProgressMessage(task.Id, "Comparison started");

        // The result is a placeholder with InProgress set; the job is given its Id to fill in.
        var newComparison = new ComparisonResult
        {
            CreatedAt = DateTime.UtcNow,
            ProjectId = null,
            Status = "Identical",
            InProgress = true
        };
        db.Comparisons.Add(newComparison);
        // Saving here makes newComparison.Id available for the run step and the job.
        db.SaveChanges();

        // A step row is looked up by run and index, so a rerun points the existing row at the new
        // result instead of adding a second row for the same index.
        var runStep = db.PipelineRunSteps
            .FirstOrDefault(s => s.PipelineRunId == runId && s.StepIndex == stepIndex);
        if (runStep == null)
        {
            runStep = new PipelineRunStep { PipelineRunId = runId, StepIndex = stepIndex };
            db.PipelineRunSteps.Add(runStep);
        }

        runStep.ComparisonResultId = newComparison.Id;
        runStep.XLabel = xStage.Label;
        runStep.YLabel = yStage.Label;
        db.SaveChanges();

        // The stage and pipeline values are copied into locals so the job closure holds only plain
        // values and option objects, not the tracked entities. The job resolves its own service
        // from the scope it is given.
        task.ResourceId = newComparison.Id;
        var capturedTaskId = task.Id;
        var capturedResultId = newComparison.Id;
        var capturedXConnId = xStage.ConnectionDetailsId;
        var capturedYConnId = yStage.ConnectionDetailsId;
        var capturedXDb = xStage.DatabaseName;
        var capturedYDb = yStage.DatabaseName;
        var capturedXSchema = xStage.SchemaName;
        var capturedYSchema = yStage.SchemaName;
        var capturedComparisonOptions = pipeline.GetComparisonOptions();
        var capturedSnapshotOptions = pipeline.GetSnapshotOptions();
        var capturedRunId = runId;

        // Pipeline steps always compare live databases; no file source is passed here.
        var jobId = BackgroundJob(_sp, async scope =>
        {
            var orchestrationService = scope.GetRequiredService<IComparisonOrchestrationService>();
            await orchestrationService.RunAdHocAsync(
                capturedTaskId, capturedResultId,
                capturedXConnId, capturedXDb, capturedXSchema,
                capturedYConnId, capturedYDb, capturedYSchema,
                capturedComparisonOptions, capturedSnapshotOptions,
                pipelineRunId: capturedRunId, deploymentId: null,
                xSourceType: "live", xFilePath: null,
                ySourceType: "live", yFilePath: null);
        });

        // The returned job id is stored on the task and also forms the returned path.
        taskService.UpdateTaskJobId(task.Id, jobId);
        return "/api/tasks/" + jobId;
    }

    /// <summary>
    /// Recompare. Pre-enqueue approximation of
    /// ComparisonsController.RecompareComparison: reconstructs the original
    /// source connections from the before-comparison's snapshots and enqueues
    /// a fresh standalone comparison reproducing its options/deployment.
    /// </summary>
    private object EnqueueAdHocRecompare(DispatchContext ctx, ComparisonResult before, int? deploymentId)
    {
        DraraVia.Models.NewComparisonOptions opts;
        // Missing or empty stored options, or JSON that deserializes to null, fall back to a
        // default NewComparisonOptions.
        if (!string.IsNullOrEmpty(before.ComparisonOptions))
        {
            opts = Newtonsoft.Json.JsonConvert
                .DeserializeObject<DraraVia.Models.NewComparisonOptions>(before.ComparisonOptions)
                   ?? new DraraVia.Models.NewComparisonOptions();
        }
        else
        {
            opts = new DraraVia.Models.NewComparisonOptions();
        }

        {
            // For a file-sourced side no snapshot connection is looked up and 0 is passed as its
            // connection id; a live side takes the connection recorded on the original snapshot.
            bool xIsFile = opts.XSourceType == "file";
            bool yIsFile = opts.YSourceType == "file";
            int? xConn = xIsFile ? 0 : SnapshotConnectionId(before.XSnapshotId);
            int? yConn = yIsFile ? 0 : SnapshotConnectionId(before.YSnapshotId);

            // Both checks run before any task or result is created, so a failed recompare leaves
            // nothing behind.
            if ((!xIsFile && xConn == null) || (!yIsFile && yConn == null))
                throw new InvalidOperationException("The original connections are no longer available.");
            if ((xIsFile && string.IsNullOrWhiteSpace(opts.XFilePath)) ||
                (yIsFile && string.IsNullOrWhiteSpace(opts.YFilePath)))
                throw new InvalidOperationException("The original SQL file is no longer available.");

            var taskService = ctx.Scope.GetRequiredService<ITaskService>();
            var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();
            var task = taskService.CreateTask();
            task.ResourceType = ResourceType.Comparison;
            taskService.AddProgressMessage(task.Id, "Comparison started");

            // The sweep runs before the new result is added, so it acts only on results that
            // existed before this call.
            AdHocComparisonSweeper.Sweep(db);
            var newComparison = new ComparisonResult
            {
                CreatedAt = DateTime.UtcNow,
                ProjectId = null,
                Status = "Identical",
                InProgress = true,
                ComparisonOptions = before.ComparisonOptions
            };
            db.Comparisons.Add(newComparison);
            db.SaveChanges();

            task.ResourceId = newComparison.Id;
            var capturedTaskId = task.Id;
            var capturedResultId = newComparison.Id;
            // Null database and schema names from the original result are passed as empty strings.
            var capturedXDb = before.XDatabaseName ?? string.Empty;
            var capturedYDb = before.YDatabaseName ?? string.Empty;
            var capturedXSchema = before.XSchemaName ?? string.Empty;
            var capturedYSchema = before.YSchemaName ?? string.Empty;
            var licenceSvc = ctx.Scope.GetRequiredService<Utils.ILicenceService>();
            // The licence check is made now, not when the job runs, and the same restriction flag
            // shapes both the comparison and snapshot options.
            var restricted = FreeTier.RestrictsOptions(licenceSvc);
            var capturedComparisonOptions = opts.ToComparisonOptions(restricted);
            var capturedSnapshotOptions = opts.ToSnapshotOptions(restricted);

            // xConn and yConn are non-null here: the earlier check throws for a null live
            // connection, and file sides were set to 0.
            var jobId = BackgroundJob(_sp, async scope =>
            {
                var orchestrationService = scope.GetRequiredService<IComparisonOrchestrationService>();
                await orchestrationService.RunAdHocAsync(
                    capturedTaskId, capturedResultId,
                    xConn.Value, capturedXDb, capturedXSchema,
                    yConn.Value, capturedYDb, capturedYSchema,
                    capturedComparisonOptions,
                    capturedSnapshotOptions,
                    pipelineRunId: 0, deploymentId: deploymentId,
                    xSourceType: xIsFile ? "file" : "live",
                    xFilePath: xIsFile ? opts.XFilePath : null,
                    ySourceType: yIsFile ? "file" : "live",
                    yFilePath: yIsFile ? opts.YFilePath : null);
            });

            taskService.UpdateTaskJobId(task.Id, jobId);
            // The result id is returned together with the polling path so the caller can open the
            // new comparison without waiting for the job.
            return new { message = "/api/tasks/" + jobId, comparisonId = capturedResultId };
        }
    }

    /// <summary>
    /// Queues a comparison tied to a project: it creates a task and an in-progress result stub,
    /// then hands the project, result, optional X snapshot and optional deployment to RunAsync in a
    /// background job. Resolving the connections and databases is left to that service rather than
    /// done here.
    /// </summary>
    private object EnqueueComparisonBackground(DispatchContext ctx, int projectId,
        int? xSnapshotId, int? deploymentId)
    {
        var taskService = ctx.Scope.GetRequiredService<ITaskService>();
        var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();

        var task = taskService.CreateTask();
        task.ResourceType = ResourceType.Comparison;
        taskService.AddProgressMessage(task.Id, "Comparison started");

        var newComparison = new ComparisonResult
        {
            CreatedAt = DateTime.UtcNow,
            ProjectId = projectId,
            Status = "Identical",
            InProgress = true
        };
        db.Comparisons.Add(newComparison);
        // Saved before the closure is built so newComparison.Id holds the generated key that the
        // job and the response use.
        db.SaveChanges();

        task.ResourceId = newComparison.Id;
        var capturedTaskId = task.Id;
        var capturedProjectId = projectId;
        var capturedResultId = newComparison.Id;
        var capturedXSnapshotId = xSnapshotId;
        var capturedDeploymentId = deploymentId;

        // Only ids are captured; the job resolves IComparisonOrchestrationService from the scope
        // passed to it.
        var jobId = BackgroundJob(_sp, async scope =>
        {
            var orchestrationService = scope.GetRequiredService<IComparisonOrchestrationService>();
            await orchestrationService.RunAsync(capturedTaskId, capturedProjectId, capturedResultId,
                capturedXSnapshotId, capturedDeploymentId);
        });

        taskService.UpdateTaskJobId(task.Id, jobId);
        // Same response shape as a recompare: the task polling path plus the new comparison's id.
        return new { message = "/api/tasks/" + jobId, comparisonId = newComparison.Id };
    }
    /// <summary>
    /// A draft request may be served from cache only if it carries no
    /// user-specific state: with normalized Models.DraftScriptOptions the old
    /// shape sniff collapses to two server-checkable fields. The real cache
    /// key is the recompared result's SnapshotHash anyway.
    /// </summary>
    private static bool IsCacheableDraft(DraraVia.Models.DraftScriptOptions opts)
        => !opts.IncludeProgressLogging &&
           (opts.IncludedDifferences == null || opts.IncludedDifferences.Count == 0);
}
