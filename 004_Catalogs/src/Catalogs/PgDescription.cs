/*
 * Attaches a description string to an object given by its object Oid, class Oid and sub-id.
 */
namespace Catalogs
{
    public struct PgDescription
    {
        public Oid ObjOid { get; set; }
        public Oid ClassOid { get; set; }
        public int ObjSubId { get; set; }
        public string Description { get; set; }
    }
}
