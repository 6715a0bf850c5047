/*
 * Implements the table owner difference directly, holding the name, schema, oid and comment fields
 * itself instead of inheriting them.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class TableOwnerDifference : ITableOwnerDifference, INameable
    {
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public uint Oid { get; set; }
        public string Comment { get; set; }
        public string Owner { get; set; }
    }
}
