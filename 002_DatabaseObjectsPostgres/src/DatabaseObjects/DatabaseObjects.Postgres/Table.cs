/*
 * Defines the table model, which extends Relation with row-level security flags, rules,
 * clustering, replica identity, inheritance, constraints, privileges and partitioning. It also
 * defines the two partitioning types the table refers to.
 */
using Newtonsoft.Json;

namespace DatabaseObjects.Postgres
{
    public class Table : Relation, ITable
    {
        /// <summary>
        /// Marks the parameterless constructor for Newtonsoft.Json, which then fills the properties
        /// through their setters.
        /// </summary>
        [JsonConstructor]
        public Table() { }
        public bool RowLevelSecurityEnabled { get; set; }
        public bool RowLevelSecurityForced { get; set; }
        public List<IRuleName> Rules { get; set; }
        public string ClusteredOnIndex { get; set; }
        public ReplicaIdentityType ReplicaIdentity { get; set; }
        public string ReplicaIdentityIndex { get; set; }
        public bool Logged { get; set; }
        public bool WithOids { get; set; }
        public string OfType { get; set; }
        public List<IParentTableName> ParentTables { get; set; }
        public List<ICheckConstraint> CheckConstraints { get; set; }
        public IPrimaryKeyConstraint PrimaryKeyConstraint { get; set; }
        public List<IUniqueConstraint> UniqueConstraints { get; set; }
        public List<IForeignKeyConstraint> ForeignKeyConstraints { get; set; }
        public List<ObjectAcl> Privileges { get; set; }
        public IPartitionedTableOptions PartitionedTableOptions { get; set; }
        public List<IPartition> Partitions { get; set; }
    }

    /// <summary>
    /// Holds how a table is partitioned and its key columns; of the naming members, only Oid stores
    /// a value.
    /// </summary>
    public class PartitionedTableOptions : IPartitionedTableOptions
    {
        public PartitionedBy PartitionedBy { get; set; }
        public List<IColumnName> ColumnNames { get; set; }
        /// <summary>
        /// Name, SchemaName and Comment always read as empty strings, and their setters discard
        /// whatever is assigned, including values from deserialization.
        /// </summary>
        public string Name { get => string.Empty; set { } }
        public string SchemaName { get => string.Empty; set { } }
        public uint Oid { get; set; }
        public string Comment { get => string.Empty; set { } }
    }

    /// <summary>
    /// One partition, linking to its parent table and holding its partition expression as text.
    /// </summary>
    public class Partition : IPartition
    {
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public uint Oid { get; set; }
        public string Comment { get; set; }
        public IParentTableName ParentTable { get; set; }
        public string PartitionExpression { get; set; }
    }
}
