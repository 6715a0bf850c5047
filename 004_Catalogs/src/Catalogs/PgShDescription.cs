/*
 * Attaches a description to an object by object and class Oids, with no sub-id.
 */
namespace Catalogs
{
    public struct PgShDescription
    {
        public Oid ObjOid { get; set; }
        public Oid ClassOid { get; set; }
        public string Description { get; set; }
    }
}
