/*
 * Implements the table cluster difference on top of the shared named-object base.
 */
using DatabaseObjects;
using Newtonsoft.Json;

namespace Scripting.Differences.Interfaces
{
    public class TableClusterDifference : DatabaseObjectName, ITableClusterDifference, INameable
    {
        public string ClusteredOn { get; set; }
    }
}
