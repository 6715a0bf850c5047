/*
 * Holds one text search parser with its start, token, end, headline and lexeme-type functions
 * given as names.
 */
namespace Catalogs
{
    public struct PgTsParser
    {
        public Oid Oid { get; set; }
        public string PrsName { get; set; }
        public string PrsNamespace { get; set; }
        public string PrsStart { get; set; }
        public string PrsToken { get; set; }
        public string PrsEnd { get; set; }
        public string PrsHeadLine { get; set; }
        public string PrsLexType { get; set; }
        /// <summary>
        /// Each NspName field holds the schema for the like-named function; for example,
        /// PrsStartNspName goes with PrsStart.
        /// </summary>
        public string PrsStartNspName { get; set; }
        public string PrsTokenNspName { get; set; }
        public string PrsEndNspName { get; set; }
        public string PrsLexTypeNspName { get; set; }
        public string PrsHeadLineNspName { get; set; }
    }
}
