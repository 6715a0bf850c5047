/*
 * Holds one table as text (schema, name, owner and tablespace), plus flags for indexes, rules and
 * triggers.
 */
namespace Catalogs
{
    public struct PgTable
    {
        public string SchemaName { get; set; }
        public string TableName { get; set; }
        public string TableOwner { get; set; }
        public string TableSpace { get; set; }
        public bool HasIndexes { get; set; }
        public bool HasRules { get; set; }
        public bool HasTriggers { get; set; }
    }
}
