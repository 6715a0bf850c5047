/*
 * Describes a foreign key, adding to the constrained columns the referenced table, its schema and
 * columns, a match type, and actions on update and delete.
 */
namespace DatabaseObjects {
    public interface IForeignKeyConstraint : IColumnsConstraint {
        string ReferencedTable { get; }
        string ReferencedTableSchema { get; }
        List<IColumnName> ReferencedColumns { get; }
        MatchType MatchType { get; }
        ReferencedColumnChangeActionType OnUpdate { get; }
        ReferencedColumnChangeActionType OnDelete { get; }
    }
}
