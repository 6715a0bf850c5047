/*
 * Model of a logical replication subscription: its publications, owner, connection string, enabled
 * flag, slot name, synchronous commit setting and database.
 */
namespace DatabaseObjects.Postgres
{
    public class Subscription : DatabaseObjectName, ISubscription
    {
        public List<DatabaseObjectName> Publications { get; set; }
        public string Owner { get; set; }
        public string ConnectionString { get; set; }
        public bool Enabled { get; set; }
        public string SlotName { get; set; }
        public SyncCommit SyncCommitValue { get; set; }
        public string Database { get; set; }
    }
}
