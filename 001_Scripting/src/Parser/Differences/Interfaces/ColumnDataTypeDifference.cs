/*
 * Names one column and holds the column model whose data type is to be altered.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class ColumnDataTypeDifference
    {
        public string Name { get; set; }

        public IColumn ColumnToAlter { get; set; }

        public ColumnDataTypeDifference()
        {
        }
        
    }
}
