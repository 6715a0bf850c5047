/*
 * Collects the ids of comparisons that have no project, are not the optional keepId, and are not
 * referenced by any pipeline run step or deployment. It then removes those comparisons together
 * with their models and snapshots, saves once, and returns how many were deleted.
 */
using System.Linq;
using DraraVia.Models;

namespace DraraVia.Services
{
    /// <summary>
    /// Deletes comparison "rows" nobody asked for: snapshot + model dumps for comparisons
    /// that are neither project-owned nor referenced by a pipeline run step or a deployment.
    /// </summary>
    public static class AdHocComparisonSweeper
    {
        public static int Sweep(PgCompareContext db, int? keepId = null)
        {
            // These queries are not run here; they stay queryables that the filters below use
            // inside their Contains checks.
            var pipelineOwned = db.PipelineRunSteps.Where(s => s.ComparisonResultId != null).Select(s => s.ComparisonResultId!.Value);
            var deploymentOwned = db.Deployments.Select(d => d.ComparisonBeforeDeployId)
                .Concat(db.Deployments.Where(d => d.ReComparisonAfterDeployId != null).Select(d => d.ReComparisonAfterDeployId!.Value));

            var doomed = db.Comparisons
                .Where(c => c.ProjectId == null)
                .Where(c => keepId == null || c.Id != keepId.Value)
                .Where(c => !pipelineOwned.Contains(c.Id))
                .Where(c => !deploymentOwned.Contains(c.Id))
                .Select(c => c.Id)
                .ToList();
            // When nothing matches, the method returns before any removal or SaveChanges happens.
            if (doomed.Count == 0) return 0;

            // Models and snapshots tied to each doomed id by ComparisonResultId are removed in the
            // same SaveChanges as their comparisons.
            db.ComparisonModels.RemoveRange(db.ComparisonModels.Where(m => doomed.Contains(m.ComparisonResultId)));
            db.Snapshots.RemoveRange(db.Snapshots.Where(s => doomed.Contains(s.ComparisonResultId)));
            db.Comparisons.RemoveRange(db.Comparisons.Where(c => doomed.Contains(c.Id)));
            db.SaveChanges();
            return doomed.Count;
        }
    }
}
