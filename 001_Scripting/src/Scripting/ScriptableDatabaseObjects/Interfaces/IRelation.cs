/*
 * Common shape of relations: schema, owning role, temporary flag, columns, tablespace name, and an
 * options list with a HasOptions flag.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.ScriptableDatabaseObjects.Interfaces
{
    public interface IRelation :INameable
    {
        ISchema Schema { get; }
        IRole Owner { get; }
        bool Temporary { get; }
        IList<IColumn> Columns { get; }
        string Tablespace { get; }
        bool HasOptions { get; }
        IList<string> Options { get; }
    }

}
