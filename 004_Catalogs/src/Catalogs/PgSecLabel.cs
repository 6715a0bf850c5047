/*
 * Holds one security label keyed by object Oid, class Oid and sub-id, with its provider and label.
 */
namespace Catalogs
{
    public struct PgSecLabel
    {
        public Oid ObjOid { get; set; }
        public Oid ClassOid { get; set; }
        public int ObjSubId { get; set; }
        public string Provider { get; set; }
        public string Label { get; set; }
    }
}
