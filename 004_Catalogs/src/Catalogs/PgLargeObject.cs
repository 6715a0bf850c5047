/*
 * Holds one page of a large object: the object id, the page number and that page's bytes.
 */
namespace Catalogs
{
    public struct PgLargeObject
    {
        public Oid Loid { get; set; }
        public int PageNo { get; set; }
        public byte[] Data { get; set; }
    }
}
