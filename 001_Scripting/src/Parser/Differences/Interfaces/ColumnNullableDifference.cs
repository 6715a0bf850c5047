/*
 * Per-column entry that pairs a column name with its new nullability flag.
 */
namespace Scripting.Differences.Interfaces
{
    public class ColumnNullableDifference
    {
        public string Name { get; set; }

        public bool Nullable { get; set; }

        public ColumnNullableDifference()
        {
        }
    }
}
