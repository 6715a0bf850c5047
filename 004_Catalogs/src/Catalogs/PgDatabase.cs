/*
 * Holds one database row; owner, encoding, tablespace and access list are text, and the frozen
 * transaction id is also kept as a string.
 */
namespace Catalogs
{
    public struct PgDatabase
    {
        public Oid Oid { get; set; }
        public string DatName { get; set; }
        public string DatDba { get; set; }
        public string Encoding { get; set; }
        public string DatCollate { get; set; }
        public string DatCType { get; set; }
        public bool DatIsTemplate { get; set; }
        public bool DatAllowConn { get; set; }
        /// <summary>
        /// This is a plain int with no range check here, so whatever value was read is stored as
        /// is.
        /// </summary>
        public int DatConnLimit { get; set; }
        public Oid DatLastSysOid { get; set; }
        public string DatFrozenXid { get; set; }
        public string DatTablespace { get; set; }
        public string DatAcl { get; set; }
    }
}
