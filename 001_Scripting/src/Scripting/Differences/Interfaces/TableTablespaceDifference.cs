/*
 * Implements the table tablespace difference directly, holding the name, schema, oid and comment
 * fields itself instead of inheriting them.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class TableTablespaceDifference : ITableTablespaceDifference, INameable
    {
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public uint Oid { get; set; }
        public string Tablespace { get; set; }
        public string Comment { get; set; }
    }
}
