/*
 * Scriptable table that adds a column list and a default-tablespace flag to the Postgres table
 * object from DatabaseObjects.
 */
using System.Collections.Generic;

using Catalogs;
using Scripting.ScriptableDatabaseObjects.Interfaces;

namespace Scripting.ScriptableDatabaseObjects.Postgres
{

    public class Table : DatabaseObjects.Postgres.Table, ITable
    {
        public List<IColumn> Columns { get; set; }

        public bool IsDefaultTablespace { get; set; }
    }
}
