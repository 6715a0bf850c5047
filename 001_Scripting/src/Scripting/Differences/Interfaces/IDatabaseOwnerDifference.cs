/*
 * Gives a named object's new owner and whether the owner differs.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public interface IDatabaseOwnerDifference : INameable
    {
        bool IsOwnerDifferent { get; }
        string NewOwner { get; }
    }
}
