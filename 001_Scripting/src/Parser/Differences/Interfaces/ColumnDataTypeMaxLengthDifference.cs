/*
 * Per-column entry for a changed maximum length, carrying the column name, the new length, and the
 * data type with its schema.
 */
namespace Scripting.Differences.Interfaces
{
    public class ColumnDataTypeMaxLengthDifference
    {
        public string Name { get; set; }

        public long NewMaxLength { get; set; }

        public string DataType { get; set; }

        public string DataTypeSchema { get; set; }

        public ColumnDataTypeMaxLengthDifference()
        {
        }
    }
}
