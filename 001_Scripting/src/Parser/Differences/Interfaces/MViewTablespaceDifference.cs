/*
 * Holds the new tablespace name for a named materialized view.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class MViewTablespaceDifference : DatabaseObjectName
    {
        public string NewTablespace { get; set; }

        public MViewTablespaceDifference()
        {
        }
    }
}
