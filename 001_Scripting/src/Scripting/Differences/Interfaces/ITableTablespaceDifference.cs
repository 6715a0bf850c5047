/*
 * Gives a named object the tablespace name that it is to use.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public interface ITableTablespaceDifference :INameable
    {
        string Tablespace { get; }
    }
}
