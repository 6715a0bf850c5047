/*
 * Holds a unique constraint. A new instance starts validated with an empty storage parameter list,
 * while Columns stays null until a caller assigns it.
 */
namespace DatabaseObjects.Postgres
{
    public class UniqueConstraint : IUniqueConstraint
    {
        public UniqueConstraint() { }
        public string IndexTablespace { get; set; }
        public bool Deferrable { get; set; }
        public bool InitiallyDeferred { get; set; }
        public string Comment { get; set; }
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public uint Oid { get; set; }
        public bool Validated { get; set; } = true;
        public List<IStorageParameter> StorageParameters { get; set; } = new List<IStorageParameter>();
        public List<IColumnName> Columns { get; set; }
    }
}
