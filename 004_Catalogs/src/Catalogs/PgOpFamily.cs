/*
 * Holds one operator family with its method, name, namespace and owner all resolved to text rather
 * than Oids.
 */
namespace Catalogs
{
    public struct PgOpFamily
    {
        public Oid Oid { get; set; }
        public string OpfMethod { get; set; }
        public string OpfName { get; set; }
        public string OpfNamespace { get; set; }
        public string OpfOwner { get; set; }
    }
}
