/*
 * One run of a data comparison: when and how it ran, the database and schema on each side, and
 * user flags. DataProjectId is a non-nullable int, so every result belongs to a data project.
 */
using System;

namespace DraraVia.Models;

public class DataComparisonResult
{
	public int Id { get; set; }
	public DateTime CreatedAt { get; set; }
	public string Status { get; set; }
	public int DataProjectId { get; set; }
	public DataProject DataProject { get; set; }
	public string XDatabaseName { get; set; }
	public string XSchemaName { get; set; }
	public string YDatabaseName { get; set; }
	public string YSchemaName { get; set; }
	public bool InProgress { get; set; }
	public bool IsSingleSchemaComparison { get; set; }
	public long Duration { get; set; }
	public bool IsStarred { get; set; }
	public string Note { get; set; }
}
