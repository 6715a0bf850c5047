/*
 * Data holder for a foreign key constraint. It carries the referenced table and schema, the local
 * and referenced columns, and the match type. It also holds the deferral and validation flags and
 * the actions taken when referenced rows are updated or deleted.
 */
namespace DatabaseObjects.Postgres
{
    public class ForeignKeyConstraint : IForeignKeyConstraint
    {
        public string ReferencedTable { get; set; }
        public string ReferencedTableSchema { get; set; }
        public List<IColumnName> ReferencedColumns { get; set; }
        public MatchType MatchType { get; set; }
        public bool Deferrable { get; set; }
        public bool InitiallyDeferred { get; set; }
        public bool Validated { get; set; }

        public string Name { get; set; }
        public string SchemaName { get; set; }
        public string Comment { get; set; }
        public uint Oid { get; set; }
        public ReferencedColumnChangeActionType OnUpdate { get; set; }
        public ReferencedColumnChangeActionType OnDelete { get; set; }
        public List<IColumnName> Columns { get; set; }

        public ForeignKeyConstraint() { }
    }
}
