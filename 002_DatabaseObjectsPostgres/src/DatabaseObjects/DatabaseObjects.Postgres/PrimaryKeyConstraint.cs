/*
 * Data holder for a primary key constraint. It carries the deferral and validation flags, the
 * index tablespace and storage parameters, and the key columns.
 */
namespace DatabaseObjects.Postgres
{
    public class PrimaryKeyConstraint : IPrimaryKeyConstraint
    {
        public PrimaryKeyConstraint() { }
        public string IndexTablespace { get; set; }
        public bool Deferrable { get; set; }
        public bool InitiallyDeferred { get; set; }
        public string Comment { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Kept separate from Name, and nothing in this class keeps the two in step.
        /// </summary>
        public string ConstraintName { get; set; }
        public string SchemaName { get; set; }
        public uint Oid { get; set; }
        public bool Validated { get; set; }
        public List<IStorageParameter> StorageParameters { get; set; }
        public List<IColumnName> Columns { get; set; }
    }
}
