/*
 * Holds one time zone name with schema, abbreviation, UTC offset as a TimeSpan and a
 * daylight-saving flag; String here is the same type as string.
 */
using System;
namespace Catalogs
{
    public struct PgTimezoneName
    {
        public String Name { get; set; }
        public String Schema { get; set; }
        public String Abbrev { get; set; }
        public TimeSpan Utc_Offset { get; set; }
        public bool Is_Dst { get; set; }
    }
}
