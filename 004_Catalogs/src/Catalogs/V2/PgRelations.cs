/*
 * Defines plain structs, each carrying one catalog row, for ordinary and foreign tables and their
 * columns, composite type columns, partition links, views and their columns, materialized views,
 * and indexes and index columns. Table rows carry their primary key and partitioning details
 * inline, so one row describes a table's key without a separate constraint row. Column rows point
 * back to their relation through AttRelId and give their position as AttNum. Array and string
 * fields are null in a default-initialised row.
 */
namespace Catalogs.V2
{
    /// <summary>
    /// RelKind is a string while RelationKind values are chars, so matching the two takes the
    /// string's first character. RelPersistence and RelReplident are strings in the same way.
    /// </summary>
    public struct PgClassOrdinaryTable
    {
        public Oid Oid { get; set; }
        public string RelName { get; set; }
        public string RelNamespace { get; set; }
        public string RelOfType { get; set; }
        public string RelOwner { get; set; }
        public string RelTablespace { get; set; }
        public string ClusteredOnIndex { get; set; }
        public string RelPersistence { get; set; }
        public string RelKind { get; set; }
        public bool RelHasOids { get; set; }
        public bool RelRowSecurity { get; set; }
        public bool RelForceRowSecurity { get; set; }
        public bool RelIsPopulated { get; set; }
        public string RelReplident { get; set; }
        public string RelAcl { get; set; }
        /// <summary>
        /// Each entry is one option as text, such as fillfactor=70, and nothing here splits it into
        /// name and value.
        /// </summary>
        public string[] RelOptions { get; set; }
        public string Comment { get; set; }
        public string PrimaryKeyName { get; set; }
        /// <summary>
        /// These are the column numbers of the key, with the same short type as AttNum, so key
        /// columns are found by matching this table's attribute rows on AttNum.
        /// </summary>
        public short[] PrimaryKeyCols { get; set; }
        public string[] PrimaryKeyOptions { get; set; }
        public bool PrimaryKeyDeferrable { get; set; }
        public bool PrimaryKeyDeferred { get; set; }
        public string PartitionedBy { get; set; }
        /// <summary>
        /// Holds the column numbers used for partitioning, comparable with AttNum like
        /// PrimaryKeyCols, while PartitionedBy keeps the partitioning as a single text value.
        /// </summary>
        public short[] PartitioningColumns { get; set; }
    }

    /// <summary>
    /// Carries every field of PgClassOrdinaryTable except Oid, whose place FtRelId takes, plus the
    /// server and its options. The two structs share no common type, so code reading both must
    /// handle each separately.
    /// </summary>
    public struct PgForeignTable
    {
        public Oid FtRelId { get; set; }
        public string FtServer { get; set; }
        public string[] FtOptions { get; set; }
        public string RelName { get; set; }
        public string RelNamespace { get; set; }
        public string RelOfType { get; set; }
        public string RelOwner { get; set; }
        public string RelTablespace { get; set; }
        public string ClusteredOnIndex { get; set; }
        public string RelPersistence { get; set; }
        public string RelKind { get; set; }
        public bool RelHasOids { get; set; }
        public bool RelRowSecurity { get; set; }
        public bool RelForceRowSecurity { get; set; }
        public bool RelIsPopulated { get; set; }
        public string RelReplident { get; set; }
        public string RelAcl { get; set; }
        public string[] RelOptions { get; set; }
        public string Comment { get; set; }
        public string PrimaryKeyName { get; set; }
        public short[] PrimaryKeyCols { get; set; }
        public string[] PrimaryKeyOptions { get; set; }
        public bool PrimaryKeyDeferrable { get; set; }
        public bool PrimaryKeyDeferred { get; set; }
        public string PartitionedBy { get; set; }
        public short[] PartitioningColumns { get; set; }
    }

    public struct PgOrdinaryTableAttribute
    {
        public Oid AttRelId { get; set; }
        public string AttName { get; set; }
        public Oid AttTypId { get; set; }
        public string DataTypeName { get; set; }
        public string DataTypeSchema { get; set; }
        public string TypStorage { get; set; }
        public int AttStatTarget { get; set; }
        public short AttNum { get; set; }
        public int AttNDims { get; set; }
        public int AttTypMod { get; set; }
        public string AttStorage { get; set; }
        public bool AttNotNull { get; set; }
        public bool AttHasDef { get; set; }
        public string ColumnDefault { get; set; }
        /// <summary>
        /// Set for a dropped column. Such a column keeps its AttNum, so skipping these rows can
        /// leave gaps in the numbering.
        /// </summary>
        public bool AttIsDropped { get; set; }
        public char AttIdentity { get; set; }
        /// <summary>
        /// Only this attribute struct has AttGenerated, since the composite type and foreign table
        /// attribute structs lack it.
        /// </summary>
        public char AttGenerated { get; set; }
        public Oid AttCollation { get; set; }
        public string CollationName { get; set; }
        public string CollationSchema { get; set; }
        public string AttAcl { get; set; }
        public string[] AttOptions { get; set; }
        public string Comment { get; set; }
        public string ConType { get; set; }
    }

    /// <summary>
    /// Its rows link to a composite type through AttRelId, which corresponds to that type's
    /// TypRelId in PgClassCompositeType, not its Oid.
    /// </summary>
    public struct PgClassCompositeTypeAttribute
    {
        public Oid AttRelId { get; set; }
        public string AttName { get; set; }
        public Oid AttTypId { get; set; }
        public string DataTypeName { get; set; }
        public string DataTypeSchema { get; set; }
        public string TypStorage { get; set; }
        public int AttStatTarget { get; set; }
        public short AttNum { get; set; }
        public int AttNDims { get; set; }
        public int AttTypMod { get; set; }
        public string AttStorage { get; set; }
        public bool AttNotNull { get; set; }
        public bool AttHasDef { get; set; }
        public string ColumnDefault { get; set; }
        public bool AttIsDropped { get; set; }
        public char AttIdentity { get; set; }
        public Oid AttCollation { get; set; }
        public string CollationName { get; set; }
        public string CollationSchema { get; set; }
        public string AttAcl { get; set; }
        public string[] AttOptions { get; set; }
        public string Comment { get; set; }
        public string ConType { get; set; }
    }

    /// <summary>
    /// Has the same fields as PgClassCompositeTypeAttribute, and AttRelId corresponds to a
    /// PgForeignTable's FtRelId.
    /// </summary>
    public struct PgOrdinaryForeignTableAttribute
    {
        public Oid AttRelId { get; set; }
        public string AttName { get; set; }
        public Oid AttTypId { get; set; }
        public string DataTypeName { get; set; }
        public string DataTypeSchema { get; set; }
        public string TypStorage { get; set; }
        public int AttStatTarget { get; set; }
        public short AttNum { get; set; }
        public int AttNDims { get; set; }
        public int AttTypMod { get; set; }
        public string AttStorage { get; set; }
        public bool AttNotNull { get; set; }
        public bool AttHasDef { get; set; }
        public string ColumnDefault { get; set; }
        public bool AttIsDropped { get; set; }
        public char AttIdentity { get; set; }
        public Oid AttCollation { get; set; }
        public string CollationName { get; set; }
        public string CollationSchema { get; set; }
        public string AttAcl { get; set; }
        public string[] AttOptions { get; set; }
        public string Comment { get; set; }
        public string ConType { get; set; }
    }

    /// <summary>
    /// Names both sides of one parent and partition link, each with its schema, and also keeps the
    /// parent's oid.
    /// </summary>
    public struct PgTablePartition
    {
        public Oid ParentOid { get; set; }
        public string ParentName { get; set; }
        public string ParentSchema { get; set; }
        public string PartitionName { get; set; }
        public string PartitionSchema { get; set; }
        public string Expression { get; set; }
    }

    public struct PgClassView
    {
        public Oid Oid { get; set; }
        public string RelName { get; set; }
        public string RelNamespace { get; set; }
        public string RelOwner { get; set; }
        public string RelAcl { get; set; }
        public string[] RelOptions { get; set; }
        public string Comment { get; set; }
        public string ViewDefinition { get; set; }
    }

    /// <summary>
    /// Holds only name, default and comment, so view column types are not available from these
    /// rows.
    /// </summary>
    public struct PgViewAttribute
    {
        public Oid AttRelId { get; set; }
        public string AttName { get; set; }
        public string ColumnDefault { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// Unlike PgClassView, it has a tablespace and a populated flag but no RelAcl or RelOptions.
    /// </summary>
    public struct PgClassMaterializedView
    {
        public Oid Oid { get; set; }
        public string RelName { get; set; }
        public string RelNamespace { get; set; }
        public string RelOwner { get; set; }
        public string RelTablespace { get; set; }
        public bool RelIsPopulated { get; set; }
        public string Comment { get; set; }
        public string ViewDefinition { get; set; }
    }

    public struct PgClassIndex
    {
        public Oid Oid { get; set; }
        public string IndexName { get; set; }
        public string TableName { get; set; }
        public string SchemaName { get; set; }
        public string AccessMethodName { get; set; }
        public string TableSpace { get; set; }
        public Oid IndRelId { get; set; }
        /// <summary>
        /// IndNAtts counts all index columns and IndnKeyAtts only the key columns, so the
        /// difference gives the number of included columns.
        /// </summary>
        public short IndNAtts { get; set; }
        public short IndnKeyAtts { get; set; }
        public bool IndIsUnique { get; set; }
        public bool IndIsExclusion { get; set; }
        public bool IndImmediate { get; set; }
        /// <summary>
        /// IndKey, IndClass and IndOption are single strings rather than arrays, so their
        /// per-column entries must be split before use.
        /// </summary>
        public string IndKey { get; set; }
        public string IndClass { get; set; }
        public string IndOption { get; set; }
        public string IndExpr { get; set; }
        public string IndPred { get; set; }
        public string Comment { get; set; }
    }

    public struct PgClassIndexAttribute
    {
        public Oid IndexOid { get; set; }
        public string AttName { get; set; }
        public short AttNum { get; set; }
    }

    public struct PgStatisticsTableAttribute
    {
        public Oid AttRelId { get; set; }
        public string AttName { get; set; }
    }
}
