/*
 * Gives a named object's row level security enabled flag as a difference.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public interface IRowLevelSecurityEnabledDifference: INameable
    {
        bool RowLevelSecurityEnabled { get; }
    }
}
