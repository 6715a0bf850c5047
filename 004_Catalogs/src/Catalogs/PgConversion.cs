/*
 * Holds one encoding conversion row; besides the Oids ConOwner and ConNamespace, it carries Owner
 * and SchemaName as readable text.
 */
namespace Catalogs
{
    public struct PgConversion
    {
        public Oid Oid { get; set; }
        public string ConName { get; set; }
        public Oid ConNamespace { get; set; }
        public Oid ConOwner { get; set; }
        public string ConForEncoding { get; set; }
        public string Owner { get; set; }
        public string SchemaName { get; set; }
        public string ConToEncoding { get; set; }
        public string ConProc { get; set; }
        public bool ConDefault { get; set; }
    }
}
