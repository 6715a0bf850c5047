/*
 * Holds one subscription with database and owner names, enabled flag, synchronous commit setting,
 * connection string, slot name and publication names.
 */
namespace Catalogs
{
    public struct PgSubscription
    {
        public Oid Oid { get; set; }
        public string SubDb { get; set; }
        public string SubName { get; set; }
        public string SubOwner { get; set; }
        public bool SubEnabled { get; set; }
        public string SubSyncCommit { get; set; }
        public string SubConnInfo { get; set; }
        public string SubSlotName { get; set; }
        public string[] SubPublications { get; set; }
    }
}
