/*
 * Gives a named object the owner name that it is to have.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public interface ITableOwnerDifference: INameable
    {
        string Owner { get; }
    }
}
