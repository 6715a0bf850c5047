/*
 * Holds the new with-data flag for a named materialized view.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class MviewWithDataDifference : DatabaseObjectName
    {
        public bool NewWithDataValue { get; set; }

        public MviewWithDataDifference()
        {
        }
    }
}
