/*
 * Gives a named object's row level security forced flag as a difference.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public interface IRowLevelSecurityForcedDifference: INameable
    {
        bool RowLevelSecurityForced { get; }
    }
}
