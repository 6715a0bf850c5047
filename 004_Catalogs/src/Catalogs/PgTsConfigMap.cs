/*
 * Maps a configuration and token type, at a sequence position, to one dictionary Oid.
 */
namespace Catalogs
{
    public struct PgTsConfigMap
    {
        public Oid MapCfg { get; set; }
        public int MapTokenType { get; set; }
        public int MapSeqNo { get; set; }
        public Oid MapDict { get; set; }
    }
}
