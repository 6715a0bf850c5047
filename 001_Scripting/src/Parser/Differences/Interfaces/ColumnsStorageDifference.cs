/*
 * Groups the per-column storage changes of one named object and exposes them through
 * IColumnsStorageDifference.
 */
using System.Collections.Generic;
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class ColumnsStorageDifference : DatabaseObjectName, IColumnsStorageDifference
    {
        public List<ColumnStorageDifference> ColumnsToAlter { get; set; }

        public ColumnsStorageDifference()
        {
        }
    }
}
