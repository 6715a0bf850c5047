/*
 * Maps a time zone abbreviation to its UTC offset as a TimeSpan and a daylight-saving flag.
 */
using System;

namespace Catalogs
{
    public struct PgTimezoneAbbrev
    {
        public string Abbrev { get; set; }
        public TimeSpan Utc_Offset { get; set; }
        public bool Is_Dst { get; set; }

    }
}
