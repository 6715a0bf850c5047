/*
 * Carries the columns to add to a named object, along with the name, schema, comment and oid
 * fields that INameable asks for.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public class AddColumnDifference : IAddColumnDifference, INameable
    {
        public List<IColumn> ColumnsToAdd { get; set; } = new List<IColumn>();
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public string Comment { get; set; }
        public uint Oid { get; set; }
    }
}
