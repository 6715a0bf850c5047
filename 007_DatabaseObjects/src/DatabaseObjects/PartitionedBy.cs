/*
 * Lists the partitioning strategies; NotPartitioned is zero, so an unset value means no
 * partitioning.
 */
namespace DatabaseObjects {
    public enum PartitionedBy {
        NotPartitioned,Hash,Range,List
    }
}
