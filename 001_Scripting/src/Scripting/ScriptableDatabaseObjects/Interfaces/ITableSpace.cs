/*
 * Describes a named tablespace with its owning role and a default flag.
 */
using DatabaseObjects;

namespace Scripting.ScriptableDatabaseObjects.Interfaces
{
    public interface ITableSpace : INameable
    {
        bool IsDefault { get; }
        IRole Owner { get; }
    }
}
