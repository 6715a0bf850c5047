/*
 * Holds one schema row with its owner as both an Oid and a name, plus access list and Comment
 * text.
 */
namespace Catalogs
{
    public struct PgNamespace
    {
        public Oid Oid { get; set; }
        public string NspName { get; set; }
        public string Owner { get; set; }
        public Oid NspOwner { get; set; }
        public string NspAcl { get; set; }
        public string Comment { get; set; }
    }
}
