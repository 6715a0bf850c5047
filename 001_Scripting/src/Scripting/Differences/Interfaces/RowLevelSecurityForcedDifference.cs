/*
 * Implements the row level security forced difference on top of the shared named-object base.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class RowLevelSecurityForcedDifference : DatabaseObjectName, IRowLevelSecurityForcedDifference, INameable
    {
        public bool RowLevelSecurityForced { get; set; }
    }
}
