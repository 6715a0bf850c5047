/*
 * Holds a large object's Oid, its owner Oid, and its access list as text.
 */
namespace Catalogs
{
    public struct PgLargeObjectMetaData
    {
        public Oid Oid { get; set; }
        public Oid LomOwner { get; set; }
        public string LomAcl { get; set; }
    }
}
