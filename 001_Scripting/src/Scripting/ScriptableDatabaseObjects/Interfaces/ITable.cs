/*
 * Extends the shared table contract with a list of scriptable columns and a default-tablespace
 * flag.
 */
using Catalogs;
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.ScriptableDatabaseObjects.Interfaces
{
    public interface ITable : DatabaseObjects.ITable
    {
        List<IColumn> Columns { get; }
        bool IsDefaultTablespace { get; }
    }
}
