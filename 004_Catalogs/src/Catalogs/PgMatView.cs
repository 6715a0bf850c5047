/*
 * Holds one materialized view as text, with two flags, HasIndexes and IsPopulated, and its
 * Definition query text.
 */
namespace Catalogs
{
    public struct PgMatView
    {
        public string SchemaName { get; set; }
        public string MatViewName { get; set; }
        public string MatViewOwner { get; set; }
        public string Tablespace { get; set; }
        public bool HasIndexes { get; set; }
        public bool IsPopulated { get; set; }
        public string Definition { get; set; }
    }
}
