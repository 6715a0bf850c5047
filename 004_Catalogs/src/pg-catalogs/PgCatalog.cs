/*
 * Holds one in-memory snapshot of a PostgreSQL database's catalog, with one collection per catalog
 * table or derived grouping; most are keyed by Oid, and the rest are plain lists or Oid-to-list
 * groupings. NonSystemClasses and NonSystemViews filter PgClasses and PgViews against PgNamespaces
 * and are cached on first read. CurrentPgDatabase finds the PgDatabases entry named by
 * CurrentDatabaseName. Every collection starts empty at construction; those with setters can be
 * replaced wholesale, and get-only ones can only be filled in place. PgCatalogMerger builds a
 * combined catalog by reading these properties through reflection.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Catalogs
{
    /// <summary>
    /// PgCatalogMerger merges only the public readable properties not marked JsonIgnore, and only
    /// when their runtime value is a non-generic IDictionary or IList. A new property holding any
    /// other collection type would be silently skipped when catalogs are merged.
    /// </summary>
    public class PgCatalog
    {
        /// <summary>
        /// Cache behind NonSystemClasses, null until the first read. It is never cleared, so
        /// classes or namespaces added or replaced after that read are not reflected.
        /// </summary>
        private IDictionary<Oid, PgClass> nonSystemClasses;

        /// <summary>
        /// Cache behind NonSystemViews, with the same fill-once behaviour as the class cache.
        /// </summary>
        private IDictionary<Oid, PgClass> nonSystemViews;

        /// <summary>
        /// Keeps a PgClasses entry only if its namespace is neither information_schema nor any
        /// schema whose name starts with "pg_", and its own name does not start with "pg_". For
        /// example, "orders" in public is kept, "pg_orders" in public is dropped, and "orders" in
        /// pg_catalog is dropped. The result is a new dictionary, so adding to it leaves PgClasses
        /// unchanged. JsonIgnore keeps it out of serialization and out of merging, so a merged
        /// catalog computes it from the merged data.
        /// </summary>
        [JsonIgnore]
        public IDictionary<Oid, PgClass> NonSystemClasses =>
            this.nonSystemClasses ??= new Dictionary<Oid, PgClass>(
                this.PgClasses.Where(c => !this.PgNamespaces
                    .Where(n => n.Value.NspName == "information_schema" || n.Value.NspName.StartsWith("pg_"))
                    .Select(n => n.Value.Oid)
                    .Contains(c.Value.RelNamespace) && !c.Value.RelName.StartsWith("pg_")));

        /// <summary>
        /// Applies the same namespace and "pg_" name filter to PgViews instead of PgClasses, and
        /// caches the result the same way.
        /// </summary>
        [JsonIgnore]
        public IDictionary<Oid, PgClass> NonSystemViews =>
            this.nonSystemViews ??= new Dictionary<Oid, PgClass>(
                this.PgViews.Where(c => !this.PgNamespaces
                    .Where(n => n.Value.NspName == "information_schema" || n.Value.NspName.StartsWith("pg_"))
                    .Select(n => n.Value.Oid)
                    .Contains(c.Value.RelNamespace) && !c.Value.RelName.StartsWith("pg_")));

        /// <summary>
        /// Selects which PgDatabases entry CurrentPgDatabase returns; PgCatalogMerger sets it from
        /// its argument.
        /// </summary>
        public string CurrentDatabaseName { get; set; }

        /// <summary>
        /// Recomputed on every read, taking the first entry whose DatName matches exactly. If no
        /// entry matches, FirstOrDefault yields a default pair, so the result is the default value
        /// of PgDatabase.
        /// </summary>
        public PgDatabase CurrentPgDatabase =>
            this.PgDatabases.FirstOrDefault(d => d.Value.DatName == this.CurrentDatabaseName).Value;

        public IList<PgAggregate> PgAggregates { get; } = new List<PgAggregate>();

        /// <summary>
        /// When catalogs are merged, a key that appears in an earlier partial keeps that earlier
        /// record in Oid-keyed dictionaries of single records like this one. A later record with
        /// the same Oid is dropped.
        /// </summary>
        public IDictionary<Oid, PgOperator> PgOperators { get; } = new Dictionary<Oid, PgOperator>();

        public IDictionary<Oid, V2.PgSequence> PgSequences { get; } = new Dictionary<Oid, V2.PgSequence>();

        public IDictionary<Oid, PgAmop> PgAmops { get; } = new Dictionary<Oid, PgAmop>();

        public IDictionary<Oid, PgConstraint> PgConstraints { get; } = new Dictionary<Oid, PgConstraint>();

        /// <summary>
        /// Two-level grouping. When catalogs are merged, an outer key found in two partials has its
        /// inner dictionaries combined key by key instead of one replacing the other.
        /// </summary>
        public IDictionary<Oid, IDictionary<Oid, PgConstraint>> PgCheckConstraints { get; } = new Dictionary<Oid, IDictionary<Oid, PgConstraint>>();

        public IDictionary<Oid, IDictionary<Oid, PgConstraint>> PgUniqueConstraints { get; } = new Dictionary<Oid, IDictionary<Oid, PgConstraint>>();

        public IDictionary<Oid, IDictionary<Oid, PgConstraint>> PgFkConstraints { get; } = new Dictionary<Oid, IDictionary<Oid, PgConstraint>>();

        public IDictionary<Oid, V2.PgTrigger> PgV2Triggers { get; } = new Dictionary<Oid, V2.PgTrigger>();

        public IDictionary<Oid, PgFunctionArgumentType> PgFunctionArgumentTypes { get; set; } = new Dictionary<Oid, PgFunctionArgumentType>();

        public IDictionary<Oid, PgCollation> PgCollations { get; } = new Dictionary<Oid, PgCollation>();

        /// <summary>
        /// Source for NonSystemClasses. Replacing it through the setter after that property has
        /// been read does not refresh the cached result.
        /// </summary>
        public IDictionary<Oid, PgClass> PgClasses { get; set; } = new Dictionary<Oid, PgClass>();

        /// <summary>
        /// Oid-to-list grouping. When catalogs are merged, lists under the same key are
        /// concatenated with no duplicate check, so a row loaded by two partials appears twice.
        /// </summary>
        public IDictionary<Oid, List<V2.PgTablePartition>> PgTablePartitions { get; set; } = new Dictionary<Oid, List<V2.PgTablePartition>>();

        public IDictionary<Oid, V2.PgClassOrdinaryTable> PgClassOrdinaryTables { get; set; } = new Dictionary<Oid, V2.PgClassOrdinaryTable>();

        public IDictionary<Oid, V2.PgClassView> PgClassViews { get; set; } = new Dictionary<Oid, V2.PgClassView>();

        public IDictionary<Oid, V2.PgClassIndex> PgClassIndexes { get; set; } = new Dictionary<Oid, V2.PgClassIndex>();

        public IDictionary<Oid, List<V2.PgClassIndexAttribute>> PgClassIndexAttributes { get; set; } = new Dictionary<Oid, List<V2.PgClassIndexAttribute>>();

        public IDictionary<Oid, List<V2.PgStatisticsTableAttribute>> PgStatisticsTableAttribute { get; set; } = new Dictionary<Oid, List<V2.PgStatisticsTableAttribute>>();

        public IDictionary<Oid, V2.PgClassMaterializedView> PgClassMaterializedViews { get; set; } = new Dictionary<Oid, V2.PgClassMaterializedView>();

        public IDictionary<Oid, List<V2.PgOrdinaryTableAttribute>> PgOrdinaryTableAttributes { get; set; } = new Dictionary<Oid, List<V2.PgOrdinaryTableAttribute>>();

        public IDictionary<Oid, List<PgFkReferencedColumn>> PgFkReferencedColumns { get; set; } = new Dictionary<Oid, List<PgFkReferencedColumn>>();

        public IDictionary<Oid, List<V2.PgOrdinaryForeignTableAttribute>> PgOrdinaryForeignTableAttributes { get; set; } = new Dictionary<Oid, List<V2.PgOrdinaryForeignTableAttribute>>();

        public IDictionary<Oid, List<V2.PgViewAttribute>> PgViewAttributes { get; set; } = new Dictionary<Oid, List<V2.PgViewAttribute>>();

        public IDictionary<Oid, List<V2.PgClassCompositeTypeAttribute>> PgCompositeTypeAttributes { get; set; } = new Dictionary<Oid, List<V2.PgClassCompositeTypeAttribute>>();

        public IDictionary<Oid, V2.PgClassCompositeType> PgClassCompositeTypes { get; set; } = new Dictionary<Oid, V2.PgClassCompositeType>();

        public IDictionary<Oid, V2.PgDomainType> PgDomains { get; set; } = new Dictionary<Oid, V2.PgDomainType>();

        public IDictionary<Oid, List<V2.PgDomainCheckConstraint>> PgDomainCheckConstraints { get; set; } = new Dictionary<Oid, List<V2.PgDomainCheckConstraint>>();

        public IDictionary<Oid, List<ViewDependency>> ViewDependencies { get; set; } = new Dictionary<Oid, List<ViewDependency>>();

        /// <summary>
        /// Holds PgClass records like PgClasses and is the source that NonSystemViews filters.
        /// </summary>
        public IDictionary<Oid, PgClass> PgViews { get; set; } = new Dictionary<Oid, PgClass>();

        public IDictionary<Oid, PgPartitionedTable> PgPartitionedTables { get; set; } = new Dictionary<Oid, PgPartitionedTable>();

        public IDictionary<Oid, List<V2.PgPolicy>> PgPolicies { get; set; } = new Dictionary<Oid, List<V2.PgPolicy>>();

        public IDictionary<Oid, List<V2.PgPolicyRole>> PgPolicyRoles { get; set; } = new Dictionary<Oid, List<V2.PgPolicyRole>>();

        public IDictionary<Oid, List<PgAttribute>> PgAttributes { get; set; } = new Dictionary<Oid, List<PgAttribute>>();

        public IList<V2.PgStatisticExt> PgStatisticsEx { get; set; } = new List<V2.PgStatisticExt>();

        /// <summary>
        /// Plain list. Merging appends every partial's items in partial order, so identical rows
        /// from different partials are all kept.
        /// </summary>
        public IList<PgDepend> PgDepends { get; } = new List<PgDepend>();

        public IList<RuleTableDependency> RuleTableDependencies { get; } = new List<RuleTableDependency>();

        public IList<SequenceOwnership> SequenceOwnerships { get; } = new List<SequenceOwnership>();

        /// <summary>
        /// Consulted by both non-system filters, which call StartsWith on each NspName and on each
        /// filtered RelName. Those names must therefore be non-null when the filters are first
        /// read.
        /// </summary>
        public IDictionary<Oid, PgNamespace> PgNamespaces { get; set; } = new Dictionary<Oid, PgNamespace>();

        public IDictionary<Oid, PgPublication> PgPublications { get; set; } = new Dictionary<Oid, PgPublication>();

        public IDictionary<Oid, PgSubscription> PgSubscriptions { get; set; } = new Dictionary<Oid, PgSubscription>();

        public IList<PgPublicationRel> PgPublicationRel { get; set; } = new List<PgPublicationRel>();

        public IDictionary<Oid, PgDatabase> PgDatabases { get; set; } = new Dictionary<Oid, PgDatabase>();

        public IDictionary<Oid, PgType> PgTypes { get; set; } = new Dictionary<Oid, PgType>();

        public IDictionary<Oid, PgProc> PgProcs { get; set; } = new Dictionary<Oid, PgProc>();

        public IDictionary<Oid, V2.PgProc> PgFunctions { get; set; } = new Dictionary<Oid, V2.PgProc>();

        public IDictionary<Oid, PgLang> PgLangs { get; } = new Dictionary<Oid, PgLang>();

        public IDictionary<Oid, PgAm> PgAccessMethods { get; } = new Dictionary<Oid, PgAm>();

        public IDictionary<Oid, PgTablespace> PgTablespaces { get; } = new Dictionary<Oid, PgTablespace>();

        public IDictionary<Oid, PgAmproc> PgAmProcs { get; } = new Dictionary<Oid, PgAmproc>();

        public IDictionary<Oid, PgAttrDef> PgAttrDefs { get; } = new Dictionary<Oid, PgAttrDef>();

        public IList<PgAuthMember> PgAuthMembers { get; } = new List<PgAuthMember>();

        public IDictionary<Oid, PgCast> PgCasts { get; } = new Dictionary<Oid, PgCast>();

        public IList<PgEventTrigger> PgEventTriggers { get; } = new List<PgEventTrigger>();

        public IDictionary<Oid, PgConversion> PgConversions { get; } = new Dictionary<Oid, PgConversion>();

        public IList<PgDbRoleSetting> PgDbRoleSettings { get; } = new List<PgDbRoleSetting>();

        public IDictionary<Oid, PgDefaultAcl> PgDefaultAcls { get; } = new Dictionary<Oid, PgDefaultAcl>();

        public IDictionary<Oid, List<PgEnumLabel>> PgEnumLabels { get; } = new Dictionary<Oid, List<PgEnumLabel>>();

        public IDictionary<Oid, V2.PgEnumType> PgEnumTypes { get; } = new Dictionary<Oid, V2.PgEnumType>();

        public IDictionary<Oid, PgExtension> PgExtensions { get; } = new Dictionary<Oid, PgExtension>();

        public IDictionary<Oid, PgForeignDataWrapper> PgForeignDataWrappers { get; } = new Dictionary<Oid, PgForeignDataWrapper>();

        public IDictionary<Oid, PgForeignServer> PgForeignServers { get; } = new Dictionary<Oid, PgForeignServer>();

        public IList<V2.PgForeignTable> PgForeignTables { get; } = new List<V2.PgForeignTable>();

        public IDictionary<Oid, PgIndex> PgIndexes { get; } = new Dictionary<Oid, PgIndex>();

        public IDictionary<Oid, List<PgIndex>> PgIndexesByTable { get; } = new Dictionary<Oid, List<PgIndex>>();

        public IList<PgInheritance> PgInheritances { get; } = new List<PgInheritance>();

        public IList<PgForeignTableInheritance> PgForeignTableInheritances { get; } = new List<PgForeignTableInheritance>();

        public IList<PgLargeObject> PgLargeObjects { get; } = new List<PgLargeObject>();

        public IDictionary<Oid, PgLargeObjectMetaData> PgLargeObjectMetaData { get; } = new Dictionary<Oid, PgLargeObjectMetaData>();

        public IDictionary<Oid, PgOpClass> PgOpClasses { get; } = new Dictionary<Oid, PgOpClass>();

        public IDictionary<Oid, PgOpFamily> PgOpFamilies { get; } = new Dictionary<Oid, PgOpFamily>();

        public IList<PgPlTemplate> PgPlTemplates { get; } = new List<PgPlTemplate>();

        public IList<PgRange> PgRanges { get; } = new List<PgRange>();

        public IDictionary<Oid, PgRewrite> PgRewrites { get; set; } = new Dictionary<Oid, PgRewrite>();

        public IList<PgSecLabel> PgSecLabels { get; } = new List<PgSecLabel>();

        public IList<PgShDepend> PgShDepends { get; } = new List<PgShDepend>();

        public IList<PgShDescription> PgShDescriptions { get; } = new List<PgShDescription>();

        public IList<PgShSecLabel> PgShSecLabels { get; } = new List<PgShSecLabel>();

        public IList<PgStatistic> PgStatistics { get; } = new List<PgStatistic>();

        public IDictionary<Oid, PgTrigger> PgTriggers { get; } = new Dictionary<Oid, PgTrigger>();

        public IDictionary<Oid, V2.PgTsConfig> PgTsConfigs { get; } = new Dictionary<Oid, V2.PgTsConfig>();

        public IList<PgTsConfigMap> PgTsConfigMaps { get; } = new List<PgTsConfigMap>();

        public IDictionary<Oid, V2.PgTsDict> PgTsDictionaries { get; } = new Dictionary<Oid, V2.PgTsDict>();

        public IDictionary<Oid, PgTsParser> PgTsParsers { get; } = new Dictionary<Oid, PgTsParser>();

        public IDictionary<Oid, PgTsTemplate> PgTsTemplates { get; } = new Dictionary<Oid, PgTsTemplate>();

        public IDictionary<Oid, PgUserMapping> PgUserMappings { get; } = new Dictionary<Oid, PgUserMapping>();

        public IList<PgAvailableExtension> PgAvailableExtensions { get; } = new List<PgAvailableExtension>();

        public IList<PgAvailableExtensionVersion> PgAvailableExtensionVersions { get; } = new List<PgAvailableExtensionVersion>();

        public IList<PgCursor> PgCursors { get; } = new List<PgCursor>();

        public IList<PgGroup> PgGroups { get; } = new List<PgGroup>();

        public IList<PgInd> PgInds { get; } = new List<PgInd>();

        public IList<PgLock> PgLocks { get; } = new List<PgLock>();

        public IList<PgPreparedStatement> PgPreparedStatements { get; } = new List<PgPreparedStatement>();

        public IList<PgPreparedXact> PgPreparedXacts { get; } = new List<PgPreparedXact>();

        public IDictionary<Oid, PgRole> PgRoles { get; } = new Dictionary<Oid, PgRole>();

        public IList<PgRule> PgRules { get; } = new List<PgRule>();

        public IList<PgSecLab> PgSecLabs { get; } = new List<PgSecLab>();

        /// <summary>
        /// The only collection keyed by a string instead of an Oid. On a merge conflict, the first
        /// partial's setting is kept.
        /// </summary>
        public IDictionary<string, PgSetting> PgSettings { get; } = new Dictionary<string, PgSetting>();

        public IDictionary<Oid, PgShadow> PgShadows { get; } = new Dictionary<Oid, PgShadow>();

        public IList<PgStat> PgStats { get; } = new List<PgStat>();

        public IList<PgTable> PgTables { get; } = new List<PgTable>();

        public IList<PgTimezoneAbbrev> PgTimezoneAbbrevs { get; } = new List<PgTimezoneAbbrev>();

        public IList<PgTimezoneName> PgTimezoneNames { get; } = new List<PgTimezoneName>();

        public IDictionary<Oid, PgUser> PgUsers { get; } = new Dictionary<Oid, PgUser>();
    }
}
