/*
 * Gives a named object a WithOids flag as a difference.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public interface ITableOidsDifference: INameable
    {
        bool WithOids { get; }
    }
}
