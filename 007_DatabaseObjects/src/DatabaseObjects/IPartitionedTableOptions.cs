/*
 * Holds a partitioning strategy and its key columns; NotPartitioned is the zero value.
 */
namespace DatabaseObjects {
    public interface IPartitionedTableOptions : INameable {
        PartitionedBy PartitionedBy { get; set; }
        List<IColumnName> ColumnNames { get; set; }
    }
}
