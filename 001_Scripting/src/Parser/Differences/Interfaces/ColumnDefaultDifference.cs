/*
 * Per-column entry that pairs a column name with its new default text.
 */
namespace Scripting.Differences.Interfaces
{
    public class ColumnDefaultDifference
    {
        public string Name { get; set; }

        public string Default { get; set; }

        public ColumnDefaultDifference()
        {
        }
    }
}
