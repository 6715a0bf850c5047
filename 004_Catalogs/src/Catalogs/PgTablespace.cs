/*
 * Holds one tablespace with its owner as both an Oid and a name, plus access list, options,
 * location and Comment.
 */
namespace Catalogs
{
    public struct PgTablespace
    {
        public Oid Oid { get; set; }
        public string SpcName { get; set; }
        public Oid SpcOwner { get; set; }
        public string Owner { get; set; }
        public string SpcAcl { get; set; }
        public string[] SpcOptions { get; set; }
        public string SpcLocation { get; set; }
        public string Comment { get; set; }
    }
}
