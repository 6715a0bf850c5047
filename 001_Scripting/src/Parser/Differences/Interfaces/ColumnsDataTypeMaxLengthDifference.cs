/*
 * Groups the per-column maximum length changes of one named object and exposes them through
 * IColumnsDataTypeMaxLengthDifference.
 */
using System.Collections.Generic;
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class ColumnsDataTypeMaxLengthDifference : DatabaseObjectName, IColumnsDataTypeMaxLengthDifference
    {
        public List<ColumnDataTypeMaxLengthDifference> ColumnsToAlterDataTypeMaxLength { get; set; }

        public ColumnsDataTypeMaxLengthDifference()
        {
        }
    }
}
