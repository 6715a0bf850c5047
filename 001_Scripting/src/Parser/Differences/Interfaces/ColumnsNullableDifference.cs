/*
 * Groups the per-column nullability changes of one named object and exposes them through
 * IColumnsNullableDifference.
 */
using System.Collections.Generic;
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class ColumnsNullableDifference : DatabaseObjectName, IColumnsNullableDifference
    {
        public List<ColumnNullableDifference> ColumnsToAlter { get; set; } 

        public ColumnsNullableDifference()
        {
        }
    }
}
