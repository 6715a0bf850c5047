/*
 * Holds one publication with its owner name and flags for whether it covers all tables and which
 * of insert, update, delete and truncate it publishes.
 */
namespace Catalogs
{
    public struct PgPublication
    {
        public Oid Oid { get; set; }
        public string PubName { get; set; }
        public string PubOwner { get; set; }
        public bool PubAllTables { get; set; }
        public bool PubInsert { get; set; }
        public bool PubUpdate { get; set; }
        public bool PubDelete { get; set; }
        public bool PubTruncate { get; set; }
    }
}
