/*
 * Holds one text search configuration with its namespace, owner and parser Oids.
 */
namespace Catalogs
{
    public struct PgTsConfig
    {
        public Oid Oid { get; set; }
        public string CfgName { get; set; }
        public Oid CfgNamespace { get; set; }
        public Oid CfgOwner { get; set; }
        public Oid CfgParser { get; set; }
    }
}
