/*
 * Describes a named collation by its collate and ctype locale strings and its owner.
 */
using DatabaseObjects;

namespace Scripting.ScriptableDatabaseObjects.Interfaces
{
    public interface ICollation:INameable
    {
        string LcCollate { get; }
        string LcCType { get; }
        string Owner { get; }
    }
}
