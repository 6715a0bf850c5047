/*
 * Holds one foreign-data wrapper, with owner, handler, validator and access list as text and its
 * options as a string array.
 */
namespace Catalogs
{
    public struct PgForeignDataWrapper
    {
        public Oid Oid { get; set; }
        public string FdwName { get; set; }
        public string FdwOwner { get; set; }
        public string FdwHandler { get; set; }
        public string FdwValidator { get; set; }
        public string FdwAcl { get; set; }
        public string[] FdwOptions { get; set; }
    }
}
