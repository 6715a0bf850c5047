/*
 * Holds one text search template with its init and lexize function names and the schema name of
 * each.
 */
namespace Catalogs
{
    public struct PgTsTemplate
    {
        public Oid Oid { get; set; }
        public string TmplName { get; set; }
        public string TmplNamespace { get; set; }
        public string TmplInit { get; set; }
        public string TmplLexize { get; set; }
        public string TmplInitNspName { get; set; }
        public string TmplLexizeNspName { get; set; }
    }
}
