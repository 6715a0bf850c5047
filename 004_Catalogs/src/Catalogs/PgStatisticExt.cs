/*
 * Holds one extended statistics object with its relation, namespace and owner Oids, its column
 * numbers as shorts and its kinds as chars.
 */
namespace Catalogs
{
    public struct PgStatisticExt
    {
        public Oid StxRelId { get; set; }
        public string StxName { get; set; }
        public Oid StxNamespace { get; set; }
        public Oid StxOwner { get; set; }
        public short[] StxKeys { get; set; }
        public char[] StxKind { get; set; }
    }
}
