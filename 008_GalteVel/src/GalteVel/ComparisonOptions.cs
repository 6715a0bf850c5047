using Comparison.Comparers;

namespace GalteVel;

/// <summary>
/// The CLI's comparison options: what to ignore and which schemas, object types and names to compare.
/// Object type names are the singular, lower-case names the commands normalise to ("table", "materializedview", ...).
/// </summary>
public class ComparisonOptions
{
    public bool IgnoreOwner { get; set; }
    public bool IgnoreTablespace { get; set; }
    public bool IgnorePrivileges { get; set; }
    public bool IgnoreColumnOrder { get; set; }
    public bool IgnoreWhitespace { get; set; }
    public bool IgnoreComments { get; set; }
    public bool IgnoreCase { get; set; }
    public bool IgnoreDefaults { get; set; }
    public bool IgnoreStatistics { get; set; }
    public bool IgnorePartitions { get; set; }

    /// <summary>Schemas to compare, comma-separated.</summary>
    public string? SchemaFilter { get; set; }

    /// <summary>Schemas to leave out, comma-separated, wildcards allowed.</summary>
    public string? ExcludeSchemas { get; set; }

    /// <summary>Object names to compare, comma-separated, wildcards allowed.</summary>
    public string? IncludePattern { get; set; }

    /// <summary>Object names to leave out, comma-separated, wildcards allowed.</summary>
    public string? ExcludePattern { get; set; }

    /// <summary>Object types to compare; null or empty means all.</summary>
    public HashSet<string>? ObjectTypes { get; set; }

    /// <summary>
    /// The object types to read from the catalog.
    /// </summary>
    public ObjectTypeFilterOptions ToObjectTypeFilterOptions()
    {
        var filter = new ObjectTypeFilterOptions { IncludePartitions = !IgnorePartitions };
        if (ObjectTypes == null || ObjectTypes.Count == 0)
        {
            // everything, as SchemaLoader's default (and so pgc snapshot) reads it
            filter.CompareRoles = filter.CompareDatabases = filter.CompareTablespaces = true;
            return filter;
        }

        bool Has(params string[] names) => names.Any(n => ObjectTypes.Contains(n));

        filter.CompareTables = Has("table");
        filter.CompareViews = Has("view");
        filter.CompareMaterializedViews = Has("materializedview");
        filter.CompareTriggers = Has("trigger");
        filter.CompareFunctions = Has("function");
        filter.CompareProcedures = Has("procedure");
        filter.CompareIndexes = Has("index");
        filter.CompareSchemas = Has("schema");
        filter.CompareCompositeTypes = Has("compositetype", "type");
        filter.CompareEnums = Has("enum");
        filter.CompareDomains = Has("domain");
        filter.CompareExtensions = Has("extension");
        filter.CompareAccessMethods = Has("accessmethod");
        filter.CompareCasts = Has("cast");
        filter.CompareConversions = Has("conversion");
        filter.CompareEventTriggers = Has("eventtrigger");
        filter.CompareForeignDataWrappers = Has("foreigndatawrapper");
        filter.CompareOperatorFamilies = Has("operatorfamily");
        filter.CompareForeignServers = Has("foreignserver");
        filter.CompareTextSearchParsers = Has("textsearchparser");
        filter.CompareTextSearchTemplates = Has("textsearchtemplate");
        filter.CompareTextSearchDictionaries = Has("textsearchdictionary");
        filter.CompareTextSearchConfigurations = Has("textsearchconfiguration");
        filter.CompareUserMappings = Has("usermapping");
        filter.ComparePublications = Has("publication");
        filter.CompareSubscriptions = Has("subscription");
        filter.ComparePolicies = Has("policy");
        filter.CompareCollations = Has("collation");
        filter.CompareSequences = Has("sequence");
        filter.CompareStatistics = Has("statistics");
        filter.CompareOperators = Has("operator");
        filter.CompareForeignTables = Has("foreigntable");
        filter.CompareAggregates = Has("aggregate");
        filter.CompareRanges = Has("range");
        filter.CompareSettings = Has("settings");
        filter.CompareRoles = Has("role");
        return filter;
    }

    /// <summary>
    /// How to read the catalog (model: the desktop app's Project.GetSnapshotOptions).
    /// </summary>
    public SnapshotOptions ToSnapshotOptions()
    {
        return new SnapshotOptions
        {
            IgnoreTablePartitions = IgnorePartitions,
            IncludeTables = true,
            ObjectsToInclude = ToObjectTypeFilterOptions()
        };
    }
}
