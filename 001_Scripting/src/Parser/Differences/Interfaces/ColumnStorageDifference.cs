/*
 * Per-column entry that pairs a column name with its new StorageType value.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class ColumnStorageDifference
    {
        public string Name { get; set; }

        public StorageType Storage { get; set; }

        public ColumnStorageDifference()
        {
        }
    }
}
