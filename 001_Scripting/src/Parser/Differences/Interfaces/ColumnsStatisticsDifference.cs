/*
 * Groups the per-column statistics changes of one named object and exposes them through
 * IColumnsStatisticsDifference.
 */
using System.Collections.Generic;
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class ColumnsStatisticsDifference : DatabaseObjectName, IColumnsStatisticsDifference
    {
        public List<ColumnStatisticsDifference> ColumnsToAlter { get; set; }

        public ColumnsStatisticsDifference()
        {
        }
    }
}
