/*
 * Holds one range type with schema, name, subtype, collation, operator and its canonical and
 * difference functions as text, plus the type Oid.
 */
namespace Catalogs
{
    public struct PgRange
    {
        public string NspName { get; set; }
        public string RangeName { get; set; }
        public string SubTypeName { get; set; }
        public string Collation { get; set; }
        public string SubOperator { get; set; }
        public string RngCanonical { get; set; }
        public string RngSubDiff { get; set; }
        public Oid RngTypId { get; set; }
    }
}
