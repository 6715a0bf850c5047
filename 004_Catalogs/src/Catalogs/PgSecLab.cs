/*
 * Holds one security label with the object's identity, type, namespace and name resolved, plus the
 * provider and label text.
 */
namespace Catalogs
{
    public struct PgSecLab
    {
        public Oid ObjOid { get; set; }
        public Oid ClassOid { get; set; }
        public int ObjSubId { get; set; }
        public string ObjType { get; set; }
        public Oid ObjNamespace { get; set; }
        public string ObjName { get; set; }
        public string Provider { get; set; }
        public string Label { get; set; }
    }
}
