/*
 * Gives a named object the string naming what it is clustered on.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public interface ITableClusterDifference:INameable
    {
        string ClusteredOn { get; }
    }
}
