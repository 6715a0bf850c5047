/*
 * Holds one trigger with its relation and function Oids, type code, enabled state, constraint
 * links, arguments, condition and transition table names, plus resolved function and relation
 * names with their schemas.
 */
namespace Catalogs
{
    public struct PgTrigger
    {
        public Oid Oid { get; set; }
        public Oid TgRelId { get; set; }
        public string TgName { get; set; }
        public Oid TgFOid { get; set; }
        public short TgType { get; set; }
        public string TgEnabled { get; set; }
        public bool TgIsInternal { get; set; }
        public Oid TgConstrRelId { get; set; }
        public Oid TgConstraint { get; set; }
        public bool TgDeferrable { get; set; }
        public bool TgInitDeferred { get; set; }
        public short TgNArgs { get; set; }
        public string TgAttr { get; set; }
        /// <summary>
        /// TgArgs is raw bytes and TgNArgs is a separate count; nothing here splits the bytes into
        /// TgNArgs arguments.
        /// </summary>
        public byte[] TgArgs { get; set; }
        public string TgQual { get; set; }
        public string TgOldTable { get; set; }
        public string TgNewTable { get; set; }
        public string FunctionName { get; set; }
        public string FunctionNspName { get; set; }
        public string RelationName { get; set; }
        public string RelationNspName { get; set; }
    }
}
