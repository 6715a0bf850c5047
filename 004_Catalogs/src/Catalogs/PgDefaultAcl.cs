/*
 * Holds one default-privilege row: the role and namespace Oids, the object type code, and the
 * access list as text.
 */
namespace Catalogs
{
    public struct PgDefaultAcl
    {
        public Oid Oid { get; set; }
        public Oid DefAclRole { get; set; }
        public Oid DefAclNamespace { get; set; }
        public string DefAclObjType { get; set; }
        public string DefAclAcl { get; set; }
    }
}
