/*
 * Describes a subscription to named publications over a connection string, with owner, enabled
 * flag, slot name, synchronous commit level and database.
 */
namespace DatabaseObjects {
    public interface ISubscription : INameable {
        List<DatabaseObjectName> Publications { get; set; }
        string Owner { get; set; }
        string ConnectionString { get; set; }
        bool Enabled { get; set; }
        string SlotName { get; set; }
        SyncCommit SyncCommitValue { get; set; }
        string Database { get; set; }
    }
}
