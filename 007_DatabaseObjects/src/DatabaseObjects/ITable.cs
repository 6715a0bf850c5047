/*
 * Defines a table on top of the relation shape: logging and oid flags, typed-table source,
 * clustering index, row-level security flags, rules, replica identity, parent tables, constraints,
 * privileges and partitioning.
 */
namespace DatabaseObjects {
    public interface ITable : INameable, IRelation {
        bool Logged { get; set; }
        bool WithOids { get; set; }
        string OfType { get; set; }
        string ClusteredOnIndex { get; set; }
        bool RowLevelSecurityEnabled { get; set; }
        bool RowLevelSecurityForced { get; set; }
        List<IRuleName> Rules { get; set; }
        ReplicaIdentityType ReplicaIdentity { get; set; }
        string ReplicaIdentityIndex { get; set; }
        List<IParentTableName> ParentTables { get; set; }
        List<ICheckConstraint> CheckConstraints { get; set; }
        List<IUniqueConstraint> UniqueConstraints { get; set; }
        List<IForeignKeyConstraint> ForeignKeyConstraints { get; set; }
        /// <summary>
        /// Holds a single primary key, while check, unique and foreign key constraints are lists.
        /// </summary>
        IPrimaryKeyConstraint PrimaryKeyConstraint { get; set; }
        List<ObjectAcl> Privileges { get; set; }
        IPartitionedTableOptions PartitionedTableOptions { get; set; }
        /// <summary>
        /// Each partition entry names its parent table through ParentTable.
        /// </summary>
        List<IPartition> Partitions { get; set; }
    }
}
