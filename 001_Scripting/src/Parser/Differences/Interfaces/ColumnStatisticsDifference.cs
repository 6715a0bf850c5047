/*
 * Per-column entry that pairs a column name with its new statistics value.
 */
namespace Scripting.Differences.Interfaces
{
    public class ColumnStatisticsDifference
    {
        public string Name { get; set; }

        public long Statistics { get; set; }

        public ColumnStatisticsDifference()
        {
        }
    }
}
