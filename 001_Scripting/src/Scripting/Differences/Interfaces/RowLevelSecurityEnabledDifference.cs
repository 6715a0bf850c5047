/*
 * Implements the row level security enabled difference on top of the shared named-object base.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class RowLevelSecurityEnabledDifference : DatabaseObjectName, IRowLevelSecurityEnabledDifference, INameable
    {
        public bool RowLevelSecurityEnabled { get; set; }
    }
}
