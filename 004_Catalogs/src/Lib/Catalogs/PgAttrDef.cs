/*
 * Column default record: AdRelId and AdNum locate the column, and AdBin and AdSrc hold the default
 * as text.
 */
using System.Data.Common;

namespace Catalogs
{
    public struct PgAttrDef
    {
        public Oid Oid { get; set; }
        public Oid AdRelId { get; set; }
        public short AdNum { get; set; }
        public string AdBin { get; set; }
        public string AdSrc { get; set; }
    }
}
