/*
 * Project entity describing one comparison between an X side and a Y side. Each side is chosen by
 * a connection id, an optional database and schema, and a source type of "live" or "file". It also
 * holds ignore toggles, object-type switches, JSON name filters and pre- and post-deploy scripts.
 * The Get methods build the comparer, scripter and snapshot option objects from these columns.
 * When restrictAdvanced is true, name filters and table exclusion are dropped and snapshots are
 * limited to one connection. The resolved-script properties read the script files from disk each
 * time they are accessed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;
using Comparison.Comparers;
using Scripting.Statements.Create.Table;

namespace DraraVia.Models;

public class Project
{
	public int ProjectId { get; set; }
	public bool IsSample { get; set; } = false;
	[Required]
	public string Name { get; set; }
	/// <summary>
	/// On a non-nullable int, [Required] accepts any value including 0, so it is the caller that
	/// makes sure the connection ids point to real rows.
	/// </summary>
	[Required]
	public int XConnectionId { get; set; }
	[Required]
	public int YConnectionId { get; set; }
	public string? Description { get; set; }
	public DateTime CreatedAt { get; set; }

	/// <summary>
	/// The two schema values matter together: GetComparisonOptions pairs them only when both are
	/// non-blank. The database values are not read anywhere in this class.
	/// </summary>
	public string? XDatabaseToCompare { get; set; }
	public string? XSchemaToCompare { get; set; }
	public string? YDatabaseToCompare { get; set; }
	public string? YSchemaToCompare { get; set; }

	/// <summary>
	/// Passed to snapshots only when restrictAdvanced is false; otherwise an empty string is sent.
	/// </summary>
	public string? ExcludeTablesLike { get; set; }

	public bool IgnoreWhitespaceWhenComparingFunctions { get; set; }

	/// <summary>
	/// Values below 1 are raised to 1 in GetSnapshotOptions, and restrictAdvanced forces 1. For
	/// example, 0 gives 1, and 4 gives 4, or 1 when restricted.
	/// </summary>
	public int MaxParallelConnections { get; set; } = 1;
	public bool IgnoreCodeComments { get; set; } = true;
	public bool IgnoreTablespace { get; set; } = true;
	public bool IgnoreTablePartitions { get; set; } = false;
	public bool IgnorePrivileges { get; set; } = true;
	public bool IgnoreColumnOrder { get; set; }
	public bool IgnoreCase { get; set; }
	public bool IgnoreOwner { get; set; }
	public bool IgnoreDefaults { get; set; }
	public bool IgnoreStatistics { get; set; }

	public bool CompareRoles { get; set; }
	public bool CompareDatabases { get; set; }
	public bool CompareTablespaces { get; set; }

	/// <summary>
	/// JSON object mapping keys to NameFilter values, parsed in GetComparisonOptions. Malformed
	/// text makes JsonSerializer throw JsonException when the options are built, and the JSON
	/// literal null leaves NameFilters null.
	/// </summary>
	public string? ExcludeNamePatterns { get; set; }

	// Source type: "live" or "file"
	public string XSourceType { get; set; } = "live";

	public string? XFilePath { get; set; }
	public string YSourceType { get; set; } = "live";
	public string? YFilePath { get; set; }

	// Deployment scripts: "file" or "inline", the text and the file path if File was chosen
	public string PreDeployScriptSource { get; set; } = "inline";
	/// <summary>
	/// Returned as the resolved pre-deploy script when the source is not exactly "file" or no path
	/// is set.
	/// </summary>
	public string? PreDeployScript { get; set; }
	public string? PreDeployScriptPath { get; set; }

	public string PostDeployScriptSource { get; set; } = "inline";
	public string? PostDeployScript { get; set; }
	public string? PostDeployScriptPath { get; set; }

	// Resolved script content (read from the file when the source is "file" and a path is set)
	[NotMapped]
	public string? ResolvedPreDeployScript =>
		PreDeployScriptSource == "file" && !string.IsNullOrWhiteSpace(PreDeployScriptPath)
			? System.IO.File.ReadAllText(PreDeployScriptPath)
			: PreDeployScript;

	/// <summary>
	/// Works like the pre-deploy property: the file is used only when the source equals "file"
	/// (ordinal, case-sensitive) and the path is non-blank. The file is read again on every access,
	/// with no caching, and a missing file makes File.ReadAllText throw.
	/// </summary>
	[NotMapped]
	public string? ResolvedPostDeployScript =>
		PostDeployScriptSource == "file" && !string.IsNullOrWhiteSpace(PostDeployScriptPath)
			? System.IO.File.ReadAllText(PostDeployScriptPath)
			: PostDeployScript;

	/// <summary>
	/// Copies the ignore toggles and the shared object-type filter, then optionally adds name
	/// filters and a schema pair. Each call returns a new object, so changing the result does not
	/// affect the project.
	/// </summary>
	public ComparisonOptions GetComparisonOptions(bool restrictAdvanced = false)
	{
		var options = new ComparisonOptions {
			IgnoreOwner = IgnoreOwner,
			IgnoreStringWhitespace = IgnoreWhitespaceWhenComparingFunctions,
			IgnoreColumnOrder = IgnoreColumnOrder,
			IgnoreTablespace = IgnoreTablespace,
			IgnoreCodeComments = IgnoreCodeComments,
			IgnoreCase = IgnoreCase,
			IgnorePrivileges = IgnorePrivileges,
			IgnoreDefaults = IgnoreDefaults,
			IgnoreStatistics = IgnoreStatistics,
			ObjectsToInclude = GetObjectTypesToInclude()
		};

		// Name filters are skipped when restricted or when the text is null or empty.
		// Whitespace-only text still reaches the deserializer and makes it throw.
		if (!restrictAdvanced && !string.IsNullOrEmpty(ExcludeNamePatterns))
			options.NameFilters = JsonSerializer.Deserialize<Dictionary<string, NameFilter>>(ExcludeNamePatterns);

		// A schema pair is added only when both schema names are non-blank. For example, X
		// "public" with a blank Y adds nothing. This step runs whether or not restrictAdvanced is
		// set.
		if (!string.IsNullOrWhiteSpace(XSchemaToCompare) &&
		    !string.IsNullOrWhiteSpace(YSchemaToCompare))
		{
			options.PairedSchemas.Add(new SchemaPair {
				XSchema = XSchemaToCompare!,
				YSchema = YSchemaToCompare!
			});
		}

		return options;
	}

	/// <summary>
	/// Only the owner, tablespace and privilege flags affect scripting; none of the other toggles
	/// are passed on.
	/// </summary>
	public ScriptingOptions GetScriptingOptions() => new()
	{
		IgnoreOwner = IgnoreOwner,
		IgnoreTablespace = IgnoreTablespace,
		IgnorePrivileges = IgnorePrivileges
	};

	/// <summary>
	/// Example: with ExcludeTablesLike null and MaxParallelConnections 3, an unrestricted call
	/// gives an empty exclusion string and 3 connections, while a restricted call gives an empty
	/// string and 1 connection. IncludeTables is always true.
	/// </summary>
	public SnapshotOptions GetSnapshotOptions(bool restrictAdvanced = false) => new() {
		IgnoreTablePartitions = IgnoreTablePartitions,
		IncludeTables = true,
		ExcludeTablesLike = restrictAdvanced ? string.Empty : ExcludeTablesLike ?? string.Empty,
		ObjectsToInclude = GetObjectTypesToInclude(),
		MaxParallelConnections = restrictAdvanced ? 1 : MaxParallelConnections < 1 ? 1 : MaxParallelConnections
	};

	/// <summary>
	/// Same mapping as in Pipeline: each switch is copied by name, and IncludePartitions is the
	/// inverse of IgnoreTablePartitions.
	/// </summary>
	private ObjectTypeFilterOptions GetObjectTypesToInclude() => new()
	{
		CompareRoles = CompareRoles,
		CompareDatabases = CompareDatabases,
		CompareTablespaces = CompareTablespaces,
		CompareTables = CompareTables,
		CompareViews = CompareViews,
		CompareMaterializedViews = CompareMaterializedViews,
		CompareTriggers = CompareTriggers,
		CompareFunctions = CompareFunctions,
		CompareProcedures = CompareProcedures,
		CompareIndexes = CompareIndexes,
		CompareSchemas = CompareSchemas,
		CompareCompositeTypes = CompareCompositeTypes,
		CompareEnums = CompareEnums,
		CompareDomains = CompareDomains,
		CompareExtensions = CompareExtensions,
		CompareAccessMethods = CompareAccessMethods,
		CompareCasts = CompareCasts,
		CompareConversions = CompareConversions,
		CompareEventTriggers = CompareEventTriggers,
		CompareForeignDataWrappers = CompareForeignDataWrappers,
		CompareOperatorFamilies = CompareOperatorFamilies,
		CompareForeignServers = CompareForeignServers,
		CompareTextSearchParsers = CompareTextSearchParsers,
		CompareTextSearchTemplates = CompareTextSearchTemplates,
		CompareTextSearchDictionaries = CompareTextSearchDictionaries,
		CompareTextSearchConfigurations = CompareTextSearchConfigurations,
		CompareUserMappings = CompareUserMappings,
		ComparePublications = ComparePublications,
		CompareSubscriptions = CompareSubscriptions,
		CompareStatistics = CompareStatistics,
		ComparePolicies = ComparePolicies,
		CompareCollations = CompareCollations,
		CompareSequences = CompareSequences,
		CompareOperators = CompareOperators,
		CompareForeignTables = CompareForeignTables,
		CompareAggregates = CompareAggregates,
		CompareRanges = CompareRanges,
		CompareSettings = CompareSettings,
		IncludePartitions = !IgnoreTablePartitions
	};

	#region Object Types

	/// <summary>
	/// Every object type in this region is compared by default, while roles, databases and
	/// tablespaces above default to off.
	/// </summary>
	public bool CompareTables { get; set; } = true;
	public bool CompareViews { get; set; } = true;
	public bool CompareMaterializedViews { get; set; } = true;
	public bool CompareTriggers { get; set; } = true;
	public bool CompareFunctions { get; set; } = true;
	public bool CompareProcedures { get; set; } = true;
	public bool CompareIndexes { get; set; } = true;
	public bool CompareSchemas { get; set; } = true;
	public bool CompareCompositeTypes { get; set; } = true;
	public bool CompareEnums { get; set; } = true;
	public bool CompareDomains { get; set; } = true;
	public bool CompareExtensions { get; set; } = true;   // standard objects to include in compare
	public bool CompareAccessMethods { get; set; } = true;
	public bool CompareCasts { get; set; } = true;
	public bool CompareConversions { get; set; } = true;
	public bool CompareEventTriggers { get; set; } = true;
	public bool CompareForeignDataWrappers { get; set; } = true;
	public bool CompareOperatorFamilies { get; set; } = true;
	public bool CompareForeignServers { get; set; } = true;
	public bool CompareTextSearchParsers { get; set; } = true;
	public bool CompareTextSearchTemplates { get; set; } = true;
	public bool CompareTextSearchDictionaries { get; set; } = true;
	public bool CompareTextSearchConfigurations { get; set; } = true;
	public bool CompareUserMappings { get; set; } = true;
	public bool ComparePublications { get; set; } = true;
	public bool CompareSubscriptions { get; set; } = true;
	public bool CompareStatistics { get; set; } = true;
	public bool ComparePolicies { get; set; } = true;
	public bool CompareCollations { get; set; } = true;
	public bool CompareSequences { get; set; } = true;
	public bool CompareOperators { get; set; } = true;
	public bool CompareForeignTables { get; set; } = true;
	public bool CompareAggregates { get; set; } = true;
	public bool CompareRanges { get; set; } = true;
	public bool CompareSettings { get; set; } = true;

	#endregion
}
