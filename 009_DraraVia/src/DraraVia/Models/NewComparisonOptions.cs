using Comparison.Comparers;

namespace DraraVia.Models;

// The body of POST /api/comparisons (an ad-hoc comparison), kept as JSON in ComparisonResult.ComparisonOptions
// for the list and for a recompare. A side is a live database ("live": a saved connection, database, schema)
// or a .sql / pg_dump file ("file"); the options are a new project's.
public class NewComparisonOptions
{
	public string XSourceType { get; set; } = "live";
	public int? XConnectionId { get; set; }
	public int? XSnapshotId { get; set; }
	public string? XDatabase { get; set; }
	public string? XSchema { get; set; }
	public string? XFilePath { get; set; }

	public string YSourceType { get; set; } = "live";
	public int? YConnectionId { get; set; }
	public int? YSnapshotId { get; set; }
	public string? YDatabase { get; set; }
	public string? YSchema { get; set; }
	public string? YFilePath { get; set; }

	public string PreDeployScriptSource { get; set; } = "inline";
	public string? PreDeployScript { get; set; }
	public string? PreDeployScriptPath { get; set; }
	public string PostDeployScriptSource { get; set; } = "inline";
	public string? PostDeployScript { get; set; }
	public string? PostDeployScriptPath { get; set; }

	public ComparisonOptions ToComparisonOptions(bool restrictAdvanced) => AsProject().GetComparisonOptions(restrictAdvanced);

	public SnapshotOptions ToSnapshotOptions(bool restrictAdvanced) => AsProject().GetSnapshotOptions(restrictAdvanced);

	private Project AsProject() => new() { XSchemaToCompare = XSchema, YSchemaToCompare = YSchema };
}
