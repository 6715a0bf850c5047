using System.Threading.Tasks;
using Comparison.Comparers;
using DraraVia.Models;

namespace DraraVia.Services;

// Runs a project's comparison (or one involving a new snapshot) off the request
// thread, publishing progress and results, and auto-running the next pipeline
// stage when the triggering run belongs to a pipeline.
public interface IComparisonOrchestrationService
{
    // Runs a project comparison: projectId + comparisonResultId resolve the project
    // status row; xSnapshotId/deploymentId identify the triggering resource for the
    // pipeline. Auto-runs the next stage when the trigger belongs to a pipeline run.
    Task RunAsync(int taskId, int projectId, int comparisonResultId, int? xSnapshotId = null, int? deploymentId = null);

    // Runs a comparison against two explicitly-chosen live databases or snapshot files
    // (an ad-hoc comparison), recording a detail + wiring the comparison into a pipeline
    // run and auto-running the next stage. pipelineRunId is required.
    Task RunAdHocAsync(
        int taskId,
        int comparisonResultId,
        int xConnectionId,
        string xDatabase,
        string xSchema,
        int yConnectionId,
        string yDatabase,
        string ySchema,
        ComparisonOptions comparisonOptions,
        SnapshotOptions snapshotOptions,
        int pipelineRunId,
        int? deploymentId = null,
        string xSourceType = "live",
        string xFilePath = null,
        string ySourceType = "live",
        string yFilePath = null);
}
