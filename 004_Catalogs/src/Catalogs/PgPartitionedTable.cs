/*
 * Holds one partitioned table's key: the strategy as a single char, the column count, the default
 * partition Oid, and per-column attribute numbers, classes and collations as arrays.
 */
namespace Catalogs
{
    public struct PgPartitionedTable
    {
        public Oid PartRelId { get; set; }
        public char PartStrat { get; set; }
        public int PartNatts { get; set; }
        public Oid PartDefId { get; set; }
        public short[] PartAttrs { get; set; }
        public Oid[] PartClass { get; set; }
        public Oid[] PartCollation { get; set; }
        public string PartExprs { get; set; }
    }
}
