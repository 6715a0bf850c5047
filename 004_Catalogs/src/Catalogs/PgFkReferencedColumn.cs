/*
 * Names one column of a relation by relation Oid, column name and short attribute number.
 */
namespace Catalogs
{
    public struct PgFkReferencedColumn
    {
        public Oid AttRelId { get; set; }
        public string AttName { get; set; }
        public short AttNum { get; set; }
    }
}
