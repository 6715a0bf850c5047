/*
 * Holds one foreign server, with owner, wrapper, type, version and access list as text and its
 * options as a string array.
 */
namespace Catalogs
{
    public struct PgForeignServer
    {
        public Oid Oid { get; set; }
        public string SrvName { get; set; }
        public string SrvOwner { get; set; }
        public string SrvFdw { get; set; }
        public string SrvType { get; set; }
        public string SrvVersion { get; set; }
        public string SrvAcl { get; set; }
        public string[] SrvOptions { get; set; }
    }
}
