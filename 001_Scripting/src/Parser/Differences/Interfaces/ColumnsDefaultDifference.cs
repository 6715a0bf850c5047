/*
 * Groups the per-column default changes of one named object and exposes them through
 * IColumnsDefaultDifference.
 */
using System.Collections.Generic;
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class ColumnsDefaultDifference : DatabaseObjectName, IColumnsDefaultDifference
    {
        public List<ColumnDefaultDifference> ColumnsToAlterDefault { get; set; }

        public ColumnsDefaultDifference()
        {
        }
    }
}
