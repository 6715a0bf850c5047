/*
 * Holds one lock entry: the locked target (database, relation, page, tuple, transaction ids or
 * object ids), the holding process id, the lock mode, and whether the lock was granted or taken by
 * fast path.
 */
using System;

namespace Catalogs
{
    public struct PgLock
    {
        public string LockType { get; set; }
        public Oid Database { get; set; }
        public Oid Relation { get; set; }
        public int Page { get; set; }
        public short Tuple { get; set; }
        public string VirtualXid { get; set; }
        public string TransactionId { get; set; }
        public Oid ClassId { get; set; }
        public Oid ObjId { get; set; }
        public short ObjSubId { get; set; }
        public string VirtualTransaction { get; set; }
        public int Pid { get; set; }
        public string Mode { get; set; }
        public bool Granted { get; set; }
        public bool FastPath { get; set; }
    }
}
