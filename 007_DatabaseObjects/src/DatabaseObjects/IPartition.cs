/*
 * Describes a partition by its parent table's name and its partition expression text.
 */
namespace DatabaseObjects {
    public interface IPartition : INameable {
        IParentTableName ParentTable { get; set; }
        string PartitionExpression { get; set; }
    }
}
