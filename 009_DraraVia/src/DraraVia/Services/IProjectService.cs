using System.Collections.Generic;
using Comparison.Comparers;

namespace DraraVia.Services;

/// <summary>
/// StartComparison and StartReComparison return the task id as a string, whereas CreateComparison
/// takes it as an int. CreateComparison mirrors IComparisonOrchestrationService.RunAsync argument
/// for argument, with xSnapshotId and deploymentId optional. Read methods return object, so the
/// embedded snapshot and comparison shapes are set by the implementation.
/// </summary>
public interface IProjectService
{
    /// <summary>
    /// Returns all projects with embedded snapshots and comparisons
    /// </summary>
    public IEnumerable<object> GetAll();

    /// <summary>
    /// Returns a single project with embedded snapshots and comparisons by projectId
    /// </summary>
    public object Get(int projectId);

    /// <summary>
    /// Returns all comparisons for a project
    /// </summary>
    public IEnumerable<object> GetComparisons(int projectId);

    /// <summary>
    /// Returns the deployments produced by a project comparison
    /// </summary>
    public IEnumerable<object> GetDeployments(int projectId);
    
    /// <summary>
    /// Create 
    /// </summary>
    public object Create(DraraVia.Models.Project project);

    /// <summary>
    /// Creates a sample project pre‑populated with snapshot‑related entities.
    /// </summary>
    public object CreateSample();

    /// <summary>
    /// General purpose update for project
    /// </summary>
    public object Update(int projectId, DraraVia.Models.Project project);

    /// <summary>
    /// Deletes a project and all its descendants
    /// </summary>
    public void Delete(int projectId);

    /// <summary>
    /// Start a comparison against a project
    /// Returns a task Id
    /// </summary>
    public string StartComparison(int projectId);

    /// <summary>
    /// Start a re-comparison against a project, using a specific deployment's snapshot as X.
    /// Returns a task Id
    /// </summary>
    public string StartReComparison(int projectId, int deploymentId);

    /// <summary>
    /// Create a comparison
    /// Async task
    /// </summary>
    public Task CreateComparison(int taskId, int projectId, int comparisonResultId, int? xSnapshotId = null, int? deploymentId = null);
}
