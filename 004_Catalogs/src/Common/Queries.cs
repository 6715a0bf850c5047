/*
 * Chooses the SQL for each catalog row type and server version and applies an optional
 * single-schema filter. The constructor stores the options and schema name, then
 * SetupQueriesByType fills m_Queries with one factory per row type; GetQueryForType runs the
 * factory for a version and returns a new Query each call. The private properties rebuild their
 * text from the constant SQL on every read, adding IncludeSchemasFilter at the end or through a
 * {0} slot. Factories return a NoOp Query with empty text when the server lacks the catalog.
 */
using System;
using System.Collections.Generic;

namespace Snapshotting;

public partial class Queries
{
    /// <summary>
    /// Maps a catalog row type to a factory that takes the server version and builds its Query.
    /// Filled once by SetupQueriesByType and read by GetQueryForType; assigning the same type twice
    /// keeps only the later factory.
    /// </summary>
    private readonly Dictionary<Type, Func<Version, Query>> m_Queries = new Dictionary<Type, Func<Version, Query>>();
    /// <summary>
    /// Thresholds for the factories' version tests. Built from two-part strings, their build and
    /// revision parts are undefined (-1), so a server version with a third part is not below its
    /// own threshold: 9.6.12 &lt; Version9_6 is false because 12 is greater than -1, and 10.4 &lt;
    /// Version10 is false because minor 4 is greater than 0.
    /// </summary>
    private static readonly Version Version10 = new Version("10.0");
    private static readonly Version Version11 = new Version("11.0");
    private static readonly Version Version12 = new Version("12.0");
    private static readonly Version Version9_6 = new Version("9.6");
    private static readonly Version Version9_5 = new Version("9.5");
    private static readonly Version Version9_4 = new Version("9.4");
    private static readonly Version Version9_3 = new Version("9.3");

    /// <summary>
    /// A null options argument is replaced by a new default options object, so PgTrigger and the
    /// index factory can read IgnoreTablePartitions without a null check. An empty schemaName means
    /// no schema filter. The factories are registered last but only read these properties when
    /// invoked.
    /// </summary>
    public Queries(Comparison.Comparers.SnapshotOptions snapshotOptions, string schemaName  = "")
    {
        SnapshotOptions = snapshotOptions ?? new Comparison.Comparers.SnapshotOptions();
        SchemaName = schemaName;
        SetupQueriesByType();
    }
    
    /// <summary>
    /// Each property below rebuilds its SQL on every read; filtered ones append
    /// IncludeSchemasFilter to the end of the text, which must end inside a WHERE clause or a join
    /// condition where an AND fits.
    /// </summary>
    private string PgSequence => m_PgSequence + IncludeSchemasFilter();

    private string PgSequencePre10 => m_PgSequencePre10 + IncludeSchemasFilter();

    private string PgPolicy => m_PgPolicy + IncludeSchemasFilter();

    private string PgPolicyPre10 => m_PgPolicyPre10 + IncludeSchemasFilter();

    private string PgStatisticExt => m_PgStatisticExt + IncludeSchemasFilter();

    /// <summary>
    /// Format with string.Empty fills a {0} slot where the text has one; texts without a slot come
    /// back unchanged.
    /// </summary>
    private string PgPublicationPre11 => string.Format(m_PgPublicationPre11, string.Empty);

    private string PgPublication => string.Format(m_PgPublication, string.Empty);

    private string PgSubscription => string.Format(m_PgSubscription, string.Empty);

    private string PgPublicationRel => string.Format(m_PgPublicationRel, string.Empty);

    private string PgAmPre96 => string.Format(m_PgAmPre96, string.Empty);

    /// <summary>
    /// On servers from 10, partitions are always left out of the ordinary-table list, whatever
    /// SnapshotOptions.IgnoreTablePartitions says; the partition filter comes before the schema
    /// filter and both start with a newline.
    /// </summary>
    private string PgClassOrdinaryTable => m_PgClassOrdinaryTable + m_ExcludePartitionsFilter + IncludeSchemasFilter();

    private string PgClassOrdinaryTablePre12 => m_PgClassOrdinaryTablePre12 + m_ExcludePartitionsFilter + IncludeSchemasFilter();

    /// <summary>
    /// The texts for servers below 10 take no partition filter, since relispartition exists only
    /// from 10.
    /// </summary>
    private string PgClassOrdinaryTablePre93 => m_PgClassOrdinaryTablePre93 + IncludeSchemasFilter();

    private string PgClassOrdinaryTablePre94 => m_PgClassOrdinaryTablePre94 + IncludeSchemasFilter();

    private string PgClassOrdinaryTablePre95 => m_PgClassOrdinaryTablePre95 + IncludeSchemasFilter();

    private string PgClassOrdinaryTablePre10 => m_PgClassOrdinaryTablePre10 + IncludeSchemasFilter();

    private string PgClassView => m_PgClassView + IncludeSchemasFilter();

    private string PgFunction => m_PgFunction + IncludeSchemasFilter();

    private string PgFunctionPre11 => m_PgFunctionPre11 + IncludeSchemasFilter();

    private string PgFunctionPre96 => m_PgFunctionPre96 + IncludeSchemasFilter();

    private string PgClassMaterializedView => m_PgClassMaterializedView + IncludeSchemasFilter();

    /// <summary>
    /// Attribute texts end in ORDER BY, so the schema filter goes through string.Format into their
    /// {0} slot rather than being appended.
    /// </summary>
    private string PgOrdinaryTableAttribute => string.Format(m_PgOrdinaryTableAttribute, IncludeSchemasFilter());

    private string PgOrdinaryTableAttributePre10 => string.Format(m_PgOrdinaryTableAttributePre10, IncludeSchemasFilter());

    private string PgOrdinaryTableAttributePre12 => string.Format(m_PgOrdinaryTableAttributePre12, IncludeSchemasFilter());

    private string PgClassCompositeTypeAttribute => string.Format(m_PgCompositeTypeAttributes, IncludeSchemasFilter());

    private string PgClassCompositeTypeAttributePre10 => string.Format(m_PgCompositeTypeAttributesPre10, IncludeSchemasFilter());

    private string PgEnumType => m_PgEnumType + IncludeSchemasFilter();

    private string PgDomainType => m_PgDomainType + IncludeSchemasFilter();

    private string PgDomainCheckConstraint => m_PgDomainCheckConstraint + IncludeSchemasFilter();

    private string PgClassViewAttribute => string.Format(m_PgClassViewAttribute, IncludeSchemasFilter());

    private string PgNamespace => string.Format(m_PgNamespace, string.Empty);

    private string PgDatabase => string.Format(m_PgDatabase, string.Empty);

    private string PgCollationPre10 => m_PgCollationPre10 + IncludeSchemasFilter();

    private string PgCollation => m_PgCollation + IncludeSchemasFilter();

    private string PgAm => m_PgAm + IncludeSchemasFilter();

    private string PgTablespace => string.Format(m_PgTablespace, string.Empty);

    public Comparison.Comparers.SnapshotOptions SnapshotOptions { get; }

    /// <summary>
    /// A single schema name, or empty or whitespace for every non-system schema;
    /// IncludeSchemasFilter doubles its quotes before it enters SQL.
    /// </summary>
    public string SchemaName { get; }

    private string PgConstraint => m_PgConstraint + IncludeSchemasFilter();

    private string PgOperator => m_PgOperator + IncludeSchemasFilter();

    private string PgAggregate => m_PgAggregate + IncludeSchemasFilter();

    private string PgAuthMembers => string.Format(m_PgAuthMembers, string.Empty);

    private string PgCast => string.Format(m_PgCast, string.Empty);

    private string PgEventTrigger => string.Format(m_PgEventTrigger, string.Empty);

    private string PgConversion => m_PgConversion + IncludeSchemasFilter();

    private string PgEnumLabels => string.Format(m_PgEnumLabels, string.Empty);

    private string PgExtension => m_PgExtension + IncludeSchemasFilter();

    private string PgForeignDataWrapper => string.Format(m_PgForeignDataWrapper, string.Empty);

    private string PgForeignServer => string.Format(m_PgForeignServer, string.Empty);

    private string PgForeignTable => m_PgForeignTable + IncludeSchemasFilter();

    private string PgForeignTableAttribute => string.Format(m_PgForeignTableAttribute, IncludeSchemasFilter());

    private string PgForeignTableAttributePre10 => string.Format(m_PgForeignTableAttributePre10, IncludeSchemasFilter());

    /// <summary>
    /// Uses the constant as is, so the statistics-column text is never narrowed to a schema.
    /// </summary>
    private string PgStatisticsTableAttribute => m_PgStatisticsAttribute;

    private string PgClassIndex => m_PgClassIndex + IncludeSchemasFilter();

    private string PgClassIndexPre11 => m_PgClassIndexPre11 + IncludeSchemasFilter();

    private string PgClassIndexIgnoringTablePartitions => m_PgClassIndexIgnoringTablePartitions + IncludeSchemasFilter();

    private string PgClassIndexIgnoringTablePartitionsPre11 =>
        m_PgClassIndexIgnoringTablePartitionsPre11 + IncludeSchemasFilter();

    private string PgClassIndexAttribute => m_PgClassIndexAttribute + IncludeSchemasFilter();
    
    private string PgClassCompositeType => m_PgCompositeType + IncludeSchemasFilter();

    private string PgInherits => string.Format(m_PgInherits, string.Empty);

    /// <summary>
    /// The same inheritance text serves two row types: unfiltered for PgInheritance, and here with
    /// the schema filter for PgForeignTableInheritance, where the filter joins the last ON clause
    /// because the text has no WHERE.
    /// </summary>
    private string PgForeignTableInherits => m_PgInherits + IncludeSchemasFilter();

    private string PgOpFamily => m_PgOpFamily + IncludeSchemasFilter();

    private string PgRange => m_PgRange + IncludeSchemasFilter();

    /// <summary>
    /// Drops triggers on partitions when IgnoreTablePartitions is set; the V2 trigger factory uses
    /// this property only from version 10, where relispartition exists.
    /// </summary>
    private string PgTrigger => SnapshotOptions.IgnoreTablePartitions
        ? m_PgTriggerExcludingPartitions + IncludeSchemasFilter()
        : m_PgTrigger + IncludeSchemasFilter();

    private string PgTriggerPre10 => m_PgTriggerPre10 + IncludeSchemasFilter();

    private string PgTsConfig => m_PgTsConfig + IncludeSchemasFilter();

    private string PgTsDict => m_PgTsDict + IncludeSchemasFilter();

    private string PgTsParser => m_PgTsParser + IncludeSchemasFilter();

    private string PgTsTemplate => m_PgTsTemplate + IncludeSchemasFilter();

    private string PgRoles => string.Format(m_PgRoles, string.Empty);

    private string PgUserMappings => string.Format(m_PgUserMappings, string.Empty);

    private string PgFkReferencedColumns => m_PgFkReferencedColumns + IncludeSchemasFilter();

    private string PgClass => m_PgClass + IncludeSchemasFilter();

    private string PgClassPre12 => m_PgClassPre12 + IncludeSchemasFilter();

    private string PgClassPre95 => m_PgClassPre95 + IncludeSchemasFilter();

    private string PgAttribute => string.Format(m_PgAttribute, IncludeSchemasFilter());

    private string PgAttributePre10 => string.Format(m_PgAttributePre10, IncludeSchemasFilter());

    private string PgAttrDef => m_PgAttrDef + IncludeSchemasFilter();

    private string PgProc => m_PgProc + IncludeSchemasFilter();

    private string PgProcPre11 => m_PgProcPre11 + IncludeSchemasFilter();

    private string PgProcPre96 => m_PgProcPre96 + IncludeSchemasFilter();

    private string PgTriggerV1 => m_PgTriggerV1 + IncludeSchemasFilter();

    private string PgTriggerV1Pre10 => m_PgTriggerV1Pre10 + IncludeSchemasFilter();

    private string PgIndex => m_PgIndex + IncludeSchemasFilter();

    private string PgIndexPre11 => m_PgIndexPre11 + IncludeSchemasFilter();

    private string PgPartitionedTable => m_PgPartitionedTable + IncludeSchemasFilter();

    private string PgPartitionedTablePre11 => m_PgPartitionedTablePre11 + IncludeSchemasFilter();

    /// <summary>
    /// Registers one factory per catalog row type. In each chain the tests run from the lowest
    /// threshold up and the first match wins, so a version gets the text for the range below the
    /// first threshold it does not reach; texts named PreNN cover versions below NN. A NoOp query
    /// with empty text marks a catalog the server version does not have.
    /// </summary>
    private void SetupQueriesByType()
    {
        m_Queries[typeof(Catalogs.V2.PgClassOrdinaryTable)] = v =>
        {
            // Example: 9.4.20 passes neither the 9.3 nor the 9.4 test, since it is not below 9.4,
            // and stops at the 9.5 test with the Pre95 text; 11.2 gets the Pre12 text, and 12.0 or
            // later the current one.
            if (v < Version9_3) return new Query(PgClassOrdinaryTablePre93);
            if (v < Version9_4) return new Query(PgClassOrdinaryTablePre94);
            if (v < Version9_5) return new Query(PgClassOrdinaryTablePre95);
            if (v < Version10) return new Query(PgClassOrdinaryTablePre10);
            if (v < Version12) return new Query(PgClassOrdinaryTablePre12);

            return new Query(PgClassOrdinaryTable);
        };

        m_Queries[typeof(Catalogs.V2.PgOrdinaryTableAttribute)] = v =>
        {
            if (v < Version10) return new Query(PgOrdinaryTableAttributePre10);
            if (v < Version12) return new Query(PgOrdinaryTableAttributePre12);

            return new Query(PgOrdinaryTableAttribute);
        };

        m_Queries[typeof(Catalogs.PgInheritance)] = v => new Query(PgInherits);
        m_Queries[typeof(Catalogs.PgConstraint)] = v => new Query(PgConstraint);
        m_Queries[typeof(Catalogs.PgFkReferencedColumn)] = v => new Query(PgFkReferencedColumns);

        m_Queries[typeof(Catalogs.V2.PgTablePartition)] = v =>
        {
            // Partition bounds exist from version 10, so below that no query runs.
            if (v < Version10) return new Query(string.Empty) {NoOp = true};
            return new Query(m_PgTablePartitions);
        };

        m_Queries[typeof(Catalogs.ViewDependency)] = v => new Query(PgViewDependencies);
        m_Queries[typeof(Catalogs.RuleTableDependency)] = v => new Query(m_RuleTableDependencies);
        m_Queries[typeof(Catalogs.SequenceOwnership)] = v => new Query(m_SequenceOwnerships);

        m_Queries[typeof(Catalogs.V2.PgClassView)] = v => new Query(PgClassView);
        m_Queries[typeof(Catalogs.V2.PgViewAttribute)] = v => new Query(PgClassViewAttribute);

        m_Queries[typeof(Catalogs.V2.PgClassMaterializedView)] = v =>
        {
            // Materialized views exist from 9.3.
            if (v < Version9_3) return new Query(string.Empty) {NoOp = true};
            return new Query(PgClassMaterializedView);
        };

        // Below 10 the pre-10 trigger text is used whatever IgnoreTablePartitions says, since
        // those servers have no partitions.
        m_Queries[typeof(Catalogs.V2.PgTrigger)] = v => v < Version10 ? new Query(PgTriggerPre10) : new Query(PgTrigger);
        m_Queries[typeof(Catalogs.PgFunctionArgumentType)] = v => new Query(m_PgFunctionArgumentType);

        m_Queries[typeof(Catalogs.V2.PgProc)] = v =>
        {
            if (v < Version9_6) return new Query(PgFunctionPre96);
            if (v < Version11) return new Query(PgFunctionPre11);
            return new Query(PgFunction);
        };

        m_Queries[typeof(Catalogs.V2.PgClassIndex)] = v =>
        {
            // Below 10 the partition option is not consulted and the Pre11 text without
            // relispartition is used; from 10 to below 11 the option picks between the two Pre11
            // texts, and from 11 between the two current ones. Example: 10.5 with
            // IgnoreTablePartitions set gets PgClassIndexIgnoringTablePartitionsPre11.
            if (v < Version10) return new Query(PgClassIndexPre11);
            if (v < Version11)
                return !SnapshotOptions.IgnoreTablePartitions
                    ? new Query(PgClassIndexPre11)
                    : new Query(PgClassIndexIgnoringTablePartitionsPre11);
            return !SnapshotOptions.IgnoreTablePartitions ? new Query(PgClassIndex) : new Query(PgClassIndexIgnoringTablePartitions);
        };

        m_Queries[typeof(Catalogs.V2.PgClassIndexAttribute)] = v => new Query(PgClassIndexAttribute);
        m_Queries[typeof(Catalogs.PgOpClass)] = v => new Query(m_PgOpClass);
        m_Queries[typeof(Catalogs.V2.PgClassCompositeType)] = v => new Query(PgClassCompositeType);

        m_Queries[typeof(Catalogs.V2.PgClassCompositeTypeAttribute)] = v =>
            v < Version10 ? new Query(PgClassCompositeTypeAttributePre10) : new Query(PgClassCompositeTypeAttribute);

        m_Queries[typeof(Catalogs.V2.PgEnumType)] = v => new Query(PgEnumType);
        m_Queries[typeof(Catalogs.PgEnumLabel)] = v => new Query(PgEnumLabels);
        m_Queries[typeof(Catalogs.V2.PgDomainType)] = v => new Query(PgDomainType);
        m_Queries[typeof(Catalogs.V2.PgDomainCheckConstraint)] = v => new Query(PgDomainCheckConstraint);
        m_Queries[typeof(Catalogs.PgConversion)] = v => new Query(PgConversion);
        m_Queries[typeof(Catalogs.PgOpFamily)] = v => new Query(PgOpFamily);
        m_Queries[typeof(Catalogs.PgTsParser)] = v => new Query(PgTsParser);
        m_Queries[typeof(Catalogs.PgTsTemplate)] = v => new Query(PgTsTemplate);
        m_Queries[typeof(Catalogs.V2.PgTsDict)] = v => new Query(PgTsDict);
        m_Queries[typeof(Catalogs.V2.PgTsConfig)] = v => new Query(PgTsConfig);
        m_Queries[typeof(Catalogs.V2.PgStatisticsTableAttribute)] = v =>
        {
            // Extended statistics exist from 10; below that both statistics factories return NoOp.
            if (v < Version10) return new Query(string.Empty) {NoOp = true};
            return new Query(PgStatisticsTableAttribute);
        };

        m_Queries[typeof(Catalogs.V2.PgStatisticExt)] = v =>
        {
            if (v < Version10) return new Query(string.Empty) {NoOp = true};
            return new Query(PgStatisticExt);
        };

        m_Queries[typeof(Catalogs.V2.PgPolicyRole)] = v =>
        {
            if (v < Version9_5) return new Query(string.Empty) {NoOp = true};
            // Policies exist from 9.5. The role text is used without a schema filter and with an
            // empty callback as the second Query argument, as are the sequence, foreign-table,
            // auth-member, subscription and event-trigger queries.
            return new Query(m_PgPolicyRoles, ex => { });
        };

        m_Queries[typeof(Catalogs.V2.PgPolicy)] = v =>
        {
            // Three ranges: no query below 9.5, the constant-permissive text for 9.5 and 9.6, and
            // the full text from 10.
            if (v < Version9_5) return new Query(string.Empty) {NoOp = true};
            else if (v < Version10) return new Query(PgPolicyPre10);
            return new Query(PgPolicy);
        };

        m_Queries[typeof(Catalogs.PgCollation)] = v => v < Version10 ? new Query(PgCollationPre10) : new Query(PgCollation);

        m_Queries[typeof(Catalogs.V2.PgSequence)] = v =>
        {
            // Both sequence texts get an empty callback as the second Query argument.
            if (v < Version10) return new Query(PgSequencePre10, ex => { });
            return new Query(PgSequence, ex => { });
        };

        m_Queries[typeof(Catalogs.PgOperator)] = v => new Query(PgOperator);
        m_Queries[typeof(Catalogs.PgForeignTableInheritance)] = v => new Query(PgForeignTableInherits);

        m_Queries[typeof(Catalogs.V2.PgForeignTable)] = v => new Query(PgForeignTable, ex => { });

        m_Queries[typeof(Catalogs.V2.PgOrdinaryForeignTableAttribute)] = v =>
            v < Version10 ? new Query(PgForeignTableAttributePre10) : new Query(PgForeignTableAttribute);

        m_Queries[typeof(Catalogs.PgAggregate)] = v => new Query(PgAggregate);
        m_Queries[typeof(Catalogs.PgRange)] = v => new Query(PgRange);
        m_Queries[typeof(Catalogs.PgExtension)] = v => new Query(PgExtension);
        m_Queries[typeof(Catalogs.PgRole)] = v => new Query(PgRoles);
        m_Queries[typeof(Catalogs.PgAuthMember)] = v => new Query(PgAuthMembers, ex => { });
        m_Queries[typeof(Catalogs.PgDatabase)] = v => new Query(PgDatabase);
        m_Queries[typeof(Catalogs.PgUserMapping)] = v => new Query(PgUserMappings);
        m_Queries[typeof(Catalogs.PgPublication)] = v =>
        {
            // Publications exist from 10 and the truncate flag from 11, hence three cases.
            if (v < Version10) return new Query(string.Empty) {NoOp = true};

            if (v < Version11) return new Query(PgPublicationPre11);
            return new Query(PgPublication);
        };
        m_Queries[typeof(Catalogs.PgPublicationRel)] = v => v < Version10
            ? new Query(string.Empty) {NoOp = true}
            : new Query(PgPublicationRel);

        m_Queries[typeof(Catalogs.PgSubscription)] = v => v < Version10
            ? new Query(string.Empty) {NoOp = true}
            : new Query(PgSubscription, ex => { });

        m_Queries[typeof(Catalogs.PgTablespace)] = v => new Query(PgTablespace);
        m_Queries[typeof(Catalogs.PgForeignServer)] = v => new Query(PgForeignServer);
        m_Queries[typeof(Catalogs.PgEventTrigger)] = v => new Query(PgEventTrigger, ex => { });
        m_Queries[typeof(Catalogs.PgForeignDataWrapper)] = v => new Query(PgForeignDataWrapper);
        m_Queries[typeof(Catalogs.PgAm)] = v => v < Version9_6 ? new Query(PgAmPre96) : new Query(PgAm);
        m_Queries[typeof(Catalogs.PgNamespace)] = v => new Query(PgNamespace);
        m_Queries[typeof(Catalogs.PgCast)] = v => new Query(PgCast);
        m_Queries[typeof(Catalogs.PgSetting)] = v => new Query(m_PgSettings);

        // Below 9.5 the text with constant row-security flags, below 12 the one reading
        // relhasoids, then the current one.
        m_Queries[typeof(Catalogs.PgClass)] = v =>
        {
            if (v < Version9_5) return new Query(PgClassPre95);
            if (v < Version12) return new Query(PgClassPre12);
            return new Query(PgClass);
        };
        m_Queries[typeof(Catalogs.PgAttribute)] = v => v < Version10 ? new Query(PgAttributePre10) : new Query(PgAttribute);
        m_Queries[typeof(Catalogs.PgAttrDef)] = v => new Query(PgAttrDef);
        m_Queries[typeof(Catalogs.PgType)] = v => new Query(m_PgType);

        // Same thresholds as the V2 PgProc chain: proparallel arrives in 9.6 and prokind in 11.
        m_Queries[typeof(Catalogs.PgProc)] = v =>
        {
            if (v < Version9_6) return new Query(PgProcPre96);
            if (v < Version11) return new Query(PgProcPre11);
            return new Query(PgProc);
        };

        m_Queries[typeof(Catalogs.PgLang)] = v => new Query(m_PgLang);
        m_Queries[typeof(Catalogs.PgTrigger)] = v => v < Version10 ? new Query(PgTriggerV1Pre10) : new Query(PgTriggerV1);
        m_Queries[typeof(Catalogs.PgIndex)] = v => v < Version11 ? new Query(PgIndexPre11) : new Query(PgIndex);

        m_Queries[typeof(Catalogs.PgPartitionedTable)] = v =>
        {
            // Partitioned tables arrive in 10 and default partitions in 11, hence three cases.
            if (v < Version10) return new Query(string.Empty) {NoOp = true};
            if (v < Version11) return new Query(PgPartitionedTablePre11);
            return new Query(PgPartitionedTable);
        };

        m_Queries[typeof(Catalogs.PgDepend)] = v => new Query(m_PgDepend);
    }

    /// <summary>
    /// Looks up the factory and runs it for the version; an unregistered type throws
    /// KeyNotFoundException from the dictionary indexer. Every call builds a new Query with freshly
    /// built text.
    /// </summary>
    internal Query GetQueryForType(Type type, Version serverVersion) => m_Queries[type].Invoke(serverVersion);

    /// <summary>
    /// Returns empty text for a null, empty or whitespace SchemaName, so queries cover every
    /// non-system schema. Otherwise it returns a newline and an AND test on alias n with single
    /// quotes doubled so the name stays one SQL literal: sales'q1 gives AND n.nspname IN
    /// ('sales''q1'). The whole string is one literal, so a,b matches only a schema named a,b.
    /// </summary>
    private string IncludeSchemasFilter()
    {
        if (string.IsNullOrWhiteSpace(SchemaName)) return string.Empty;
        return Environment.NewLine + "      AND n.nspname IN ('" + SchemaName.Replace("'", "''") + "')";
    }
}
