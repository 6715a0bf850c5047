/*
 * Records one deployment of a script to a saved connection's database, with its outcome, error,
 * script text and change count. The comparison it came from is required, while the re-comparison
 * afterwards is an optional id with no navigation property.
 */
using System;

namespace DraraVia.Models;

public class Deployment
{
	public int Id { get; set; }
	public int? ProjectId { get; set; }
	public Project Project { get; set; }
	public int ConnectionDetailsId { get; set; }
	public ConnectionDetails ConnectionDetails { get; set; }
	public DeploymentStatus DeploymentResult { get; set; }
	public string ErrorMessage { get; set; }
	public string ScriptText { get; set; }
	public string TargetName { get; set; }
	public string DatabaseName { get; set; }
	public int NumChanges { get; set; }
	public DateTime CreatedAt { get; set; }
	public int ComparisonBeforeDeployId { get; set; }
	public ComparisonResult ComparisonBeforeDeploy { get; set; }
	public int? ReComparisonAfterDeployId { get; set; }
}
