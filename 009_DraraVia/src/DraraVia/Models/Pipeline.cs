/*
 * Pipeline entity holding a name, comparison toggles, object-type switches and links to its
 * stages, comparison edges and runs. GetComparisonOptions and GetSnapshotOptions turn the flat
 * boolean columns into the comparer's option objects. Both call GetObjectTypesToInclude, so
 * snapshots and comparisons filter the same object types. Unlike Project, it sets no name filters,
 * no paired schemas and no parallel connection limit, and it has no switch for advanced features.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Comparison.Comparers;
using Scripting.Statements.Create.Table;

namespace DraraVia.Models;

/// <summary>
/// Options specific to a pipeline run. Connections and objects are defined elsewhere (stages/comparisons).
/// Mirrors Project comparison toggles but without connections.
/// </summary>
public class Pipeline
{
	/// <summary>
	/// Primary key, found by EF naming convention (class name plus Id).
	/// </summary>
	public int PipelineId { get; set; }

	/// <summary>
	/// Validation rejects a missing name, but the property has no initializer, so a new Pipeline
	/// starts with it null.
	/// </summary>
	[Required]
	public string Name { get; set; }

	public string? Description { get; set; }

	/// <summary>
	/// This class never assigns this value, so it stays DateTime.MinValue unless the caller sets
	/// it.
	/// </summary>
	public DateTime CreatedAt { get; set; }

	// Shared comparison toggles (mirror Project)
	public bool IgnoreWhitespaceWhenComparingFunctions { get; set; }
	/// <summary>
	/// By default, code comments, tablespaces and privileges are ignored and table partitions are
	/// kept. Each of these values is copied as-is into the options objects below.
	/// </summary>
	public bool IgnoreCodeComments { get; set; } = true;
	public bool IgnoreTablespace { get; set; } = true;
	public bool IgnoreTablePartitions { get; set; } = false;
	public bool IgnorePrivileges { get; set; } = true;
	public bool IgnoreColumnOrder { get; set; }
	public bool IgnoreCase { get; set; }
	public bool IgnoreOwner { get; set; }
	public bool IgnoreDefaults { get; set; }
	public bool IgnoreStatistics { get; set; }

	/// <summary>
	/// These three default to false, while every switch in the Object Types region defaults to
	/// true. A new pipeline therefore skips roles, databases and tablespaces unless they are turned
	/// on.
	/// </summary>
	public bool CompareRoles { get; set; }
	public bool CompareDatabases { get; set; }
	public bool CompareTablespaces { get; set; }

	/// <summary>
	/// Used only by GetSnapshotOptions, where null is turned into an empty string.
	/// </summary>
	public string? ExcludeTablesLike { get; set; }

	/// <summary>
	/// These collections have no initializers, so they are null until EF loads them or the caller
	/// assigns them.
	/// </summary>
	public ICollection<PipelineStage> Stages { get; set; }
	public ICollection<PipelineComparison> Comparisons { get; set; }
	public ICollection<PipelineRun> Runs { get; set; }

	#region Object Types

	/// <summary>
	/// Each flag in this region is copied one-to-one into ObjectTypeFilterOptions by
	/// GetObjectTypesToInclude.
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
	public bool CompareExtensions { get; set; } = true;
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

	/// <summary>
	/// Builds a new options object on each call. IgnoreWhitespaceWhenComparingFunctions is passed
	/// on under the name IgnoreStringWhitespace, and every other toggle keeps its own name.
	/// </summary>
	public ComparisonOptions GetComparisonOptions() => new()
	{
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

	/// <summary>
	/// IncludeTables is fixed to true no matter what CompareTables holds. A null ExcludeTablesLike
	/// becomes an empty string. MaxParallelConnections is not set here, so the SnapshotOptions
	/// initial value applies.
	/// </summary>
	public SnapshotOptions GetSnapshotOptions() => new()
	{
		IgnoreTablePartitions = IgnoreTablePartitions,
		IncludeTables = true,
		ExcludeTablesLike = ExcludeTablesLike ?? string.Empty,
		ObjectsToInclude = GetObjectTypesToInclude()
	};

	/// <summary>
	/// IncludePartitions is the inverse of IgnoreTablePartitions, so the default of false means
	/// partitions are included. The same flag also goes directly into
	/// SnapshotOptions.IgnoreTablePartitions, so both objects carry it.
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
}
