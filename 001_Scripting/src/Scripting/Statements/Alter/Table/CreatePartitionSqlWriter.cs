/*
 * Writes CREATE TABLE ... PARTITION OF for a partition, naming both the partition and its parent
 * through NameUtils. The partition expression is appended verbatim.
 */
using DatabaseObjects;

namespace Scripting.Statements.Alter.Table
{
    // CREATE TABLE <partition> PARTITION OF <parent> <partitionExpression>;
    public static class CreatePartitionSqlWriter
    {
        public static string Write(IPartition p)
            => "CREATE TABLE " + NameUtils.GetName(p)
             + " PARTITION OF " + NameUtils.GetName(p.ParentTable)
             + " " + p.PartitionExpression + ";";
    }
}
