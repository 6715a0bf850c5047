using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace DraraVia.Models;

/// <summary>
/// Represents a comparison edge between two stages within a pipeline.
/// The stage nodes are visual representations on a UI canvas.
/// Order determines execution sequence (edge index).
/// Label is an optional annotation for this edge.
/// </summary>
public class PipelineComparison
{
	public int PipelineComparisonId { get; set; }

	public int PipelineId { get; set; }
	[JsonIgnore]
	public Pipeline Pipeline { get; set; } = null!;

	// The two stages being compared in this step (endpoints)
	public int XStageId { get; set; }
	/// <summary>
	/// Both ends hold stage keys. The edge does not have to join stages with neighbouring Order
	/// values.
	/// </summary>
	public int YStageId { get; set; }

	// Non-field editor pass-through: use XStageIndex/YStageIndex to map to stages by Order at run-time
	public int Order { get; set; }
	/// <summary>
	/// The index properties are not stored, so after a load they are back at their default of -1.
	/// </summary>
	[NotMapped]
	public int XStageIndex { get; set; } = -1;
	[NotMapped]
	public int YStageIndex { get; set; } = -1;

	public string? Label { get; set; }
}
