/*
 * Holds one operator class; method, namespace, owner, family, input type and key type are all
 * Oids, and OpcDefault is a boolean flag.
 */
namespace Catalogs
{
    public struct PgOpClass
    {
        public Oid Oid { get; set; }
        public Oid OpcMethod { get; set; }
        public string OpcName { get; set; }
        public Oid OpcNamespace { get; set; }
        public Oid OpcOwner { get; set; }
        public Oid OpcFamily { get; set; }
        public Oid OpcInType { get; set; }
        public bool OpcDefault { get; set; }
        public Oid OpcKeyType { get; set; }
    }
}
