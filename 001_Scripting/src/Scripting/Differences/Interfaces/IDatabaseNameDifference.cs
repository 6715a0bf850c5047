/*
 * Gives a named object the new name value that it is to take.
 */
using DatabaseObjects;

namespace Scripting.ScriptableDifferences.Interfaces
{
    public interface IDatabaseNameDifference: INameable
    {
        string NewNameValue { get; }
    }
}
