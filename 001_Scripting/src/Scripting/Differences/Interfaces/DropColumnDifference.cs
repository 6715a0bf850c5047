/*
 * Carries the columns to drop from a named object, along with the name, schema, oid and comment
 * fields that INameable asks for.
 */
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public class DropColumnDifference : IDropColumnDifference,INameable
    {
        public List<IColumn> ColumnsToDrop { get; set; } = new List<IColumn>();
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public uint Oid { get; set; }
        public string Comment { get; set; }
    }
}
