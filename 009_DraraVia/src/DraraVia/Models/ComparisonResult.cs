using System;

namespace DraraVia.Models;

public class ComparisonResult
{
	public int Id { get; set; }
	public DateTime CreatedAt { get; set; }
	public string Status { get; set; }
	public int? ProjectId { get; set; }
	public Project Project { get; set; }
	public int? XSnapshotId { get; set; }
	public int? YSnapshotId { get; set; }
	public string XDatabaseName { get; set; }
	public string XSchemaName { get; set; }
	public string YDatabaseName { get; set; }
	public string YSchemaName { get; set; }
	public bool InProgress { get; set; }
	public bool IsSingleSchemaComparison { get; set; }
	public long Duration { get; set; }
	public string ComparisonOptions { get; set; }
	public string SerializedDependencies { get; set; }
	public bool IsStarred { get; set; }
	public string Note { get; set; }
	// Soft-delete flag: no code that creates a row sets it, and the lists read Active rows only.
	public bool Active { get; set; } = true;
}
