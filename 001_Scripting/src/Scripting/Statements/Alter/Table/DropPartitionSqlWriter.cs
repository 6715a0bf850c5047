/*
 * Writes DROP TABLE for a partition, naming it through NameUtils.GetName on the partition object.
 */
using DatabaseObjects;

namespace Scripting.Statements.Alter.Table
{
    // DROP TABLE <partition>;
    public static class DropPartitionSqlWriter
    {
        public static string Write(IPartition p)
            => "DROP TABLE " + NameUtils.GetName(p) + ";";
    }
}
