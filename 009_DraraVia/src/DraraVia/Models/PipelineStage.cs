using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace DraraVia.Models;

/// <summary>
/// Represents a node (stage) in a pipeline. Each stage is itself a comparison endpoint
/// (database). Stages are positioned on a UI canvas and connected to
/// other stages via PipelineComparison edges.
/// </summary>
public class PipelineStage
{
	public int PipelineStageId { get; set; }

	public int PipelineId { get; set; }
	/// <summary>
	/// JsonIgnore on this back reference keeps a serialized stage from looping through
	/// Pipeline.Stages back to itself.
	/// </summary>
	[JsonIgnore]
	public Pipeline Pipeline { get; set; } = null!;

	// The database connection identifying the source/target at this stage.
	public int ConnectionDetailsId { get; set; }
	/// <summary>
	/// ConnectionDetails carries no JsonIgnore, so when it is loaded it is serialized along with
	/// the stage.
	/// </summary>
	public  ConnectionDetails ConnectionDetails { get; set; } = null!;

	// Label displayed for this node on the canvas.
	[Required]
	public string Label { get; set; }

	// Stage-specific database name override.
	[Required]
	public string? DatabaseName { get; set; }

	// Stage-specific schema filter.
	[Required]
	public string? SchemaName { get; set; }

	// Execution order of the stage within the pipeline.
	public int Order { get; set; }

	// Optional coordinates stored to persist node positions on the UI designer canvas.
	public double? CanvasX { get; set; }
	/// <summary>
	/// Each coordinate can be null on its own, so readers must handle a stage with no stored
	/// position.
	/// </summary>
	public double? CanvasY { get; set; }
}
