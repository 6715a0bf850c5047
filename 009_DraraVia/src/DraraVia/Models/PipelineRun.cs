using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;
using System.Text.Json.Serialization;
using Comparing;
using Comparison.Comparers;

namespace DraraVia.Models;

/// <summary>
/// Captures the result of executing a pipeline (one run).
/// Each step corresponds to a comparison of adjacent stages.
/// </summary>
public class PipelineRun
{
	public int PipelineRunId { get; set; }

	public int PipelineId { get; set; }
	[JsonIgnore]
	public Pipeline Pipeline { get; set; } = null!;

	public DateTime CreatedAt { get; set; }

	/// <summary>
	/// Status is free text. No set of allowed values is enforced here.
	/// </summary>
	[System.ComponentModel.DataAnnotations.Required]
	public string Status { get; set; }

	// Serialized snapshot of the pipeline configuration at execution time.
	public string SerializedStages { get; set; }
	public string SerializedComparisons { get; set; }

	// Per-step results
	public ICollection<PipelineRunStep> Steps { get; set; }
}

/// <summary>
/// One adjacent comparison executed as part of a pipeline run.
/// </summary>
public class PipelineRunStep
{
	public int PipelineRunStepId { get; set; }

	public int PipelineRunId { get; set; }
	[JsonIgnore]
	public PipelineRun PipelineRun { get; set; } = null!;

	/// <summary>
	/// StepIndex gives the position of the step within its run.
	/// </summary>
	public int StepIndex { get; set; }

	/// <summary>
	/// The labels are plain strings, not stage keys, so a step holds no reference to PipelineStage
	/// rows.
	/// </summary>
	public string XLabel { get; set; }
	public string YLabel { get; set; }

	/// <summary>
	/// Nullable, so a step can be saved with no stored comparison result.
	/// </summary>
	public int? ComparisonResultId { get; set; }
	[JsonIgnore]
	public ComparisonResult? ComparisonResult { get; set; }
}
