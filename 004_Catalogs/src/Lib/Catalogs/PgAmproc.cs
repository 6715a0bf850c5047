/*
 * Support procedure record: the family and the left and right type Oids, plus a short number,
 * place it; the procedure itself is a string.
 */
using System.Data.Common;

namespace Catalogs
{
    public struct PgAmproc
    {
        public Oid Oid { get; set; }
        public Oid AmProcFamily { get; set; }
        public Oid AmProcLeftType { get; set; }
        public Oid AmProcRightType { get; set; }
        public short AmProcNum { get; set; }
        public string Amproc { get; set; }
    }
}
