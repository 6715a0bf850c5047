/*
 * Groups the per-column data type changes of one named object and exposes them through
 * IColumnsDataTypeDifference.
 */
using System.Collections.Generic;
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class ColumnsDataTypeDifference : DatabaseObjectName, IColumnsDataTypeDifference
    {
        public List<ColumnDataTypeDifference> ColumnsToAlterDataType { get; set; }

        public ColumnsDataTypeDifference()
        {
        }
    }
}
