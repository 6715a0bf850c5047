/*
 * A saved data comparison setup with two connections, each with a database and schema, per-table
 * settings as JSON, and a connection limit that GetSnapshotOptions turns into snapshot options.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Comparison.Comparers;

namespace DraraVia.Models;

public class DataProject
{
	public int DataProjectId { get; set; }
	[Required]
	public string Name { get; set; }
	public string Description { get; set; }
	public DateTime CreatedAt { get; set; }

	public int? XConnectionId { get; set; }
	public string XDatabaseToCompare { get; set; }
	public string XSchemaToCompare { get; set; }
	public int? YConnectionId { get; set; }
	public string YDatabaseToCompare { get; set; }
	public string YSchemaToCompare { get; set; }

	// JSON of Dictionary<string, DataObjectTableConfig>
	public string SerializedTableConfigs { get; set; }

	/// <summary>
	/// Starts at 1, as does the migration's column default. GetSnapshotOptions raises anything
	/// below 1 to 1, so 0 or -3 gives 1 while 4 stays 4.
	/// </summary>
	public int MaxParallelConnections { get; set; } = 1;

	// A data comparison reads the tables and views of the two databases.
	public SnapshotOptions GetSnapshotOptions() => new() {
		IncludeTables = true,
		ObjectsToInclude = new ObjectTypeFilterOptions(),
		MaxParallelConnections = MaxParallelConnections < 1 ? 1 : MaxParallelConnections
	};
}
