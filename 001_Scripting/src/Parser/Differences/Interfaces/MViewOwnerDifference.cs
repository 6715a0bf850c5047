/*
 * Holds the new owner name for a named materialized view.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class MViewOwnerDifference : DatabaseObjectName
    {
        public string NewOwner { get; set; }

        public MViewOwnerDifference()
        {
        }
    }
}
