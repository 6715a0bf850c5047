/*
 * Links an operator to a family. Most references are Oid values, while the strategy is a short and
 * the purpose is a string.
 */
using System.Data.Common;

namespace Catalogs
{
    public struct PgAmop
    {
        public Oid Oid { get; set; }
        public Oid AmopFamily { get; set; }
        public Oid AmopLeftType { get; set; }
        public Oid AmopRightType { get; set; }
        public short AmopStrategy { get; set; }
        public string AmopPurpose { get; set; }
        public Oid AmopOpr { get; set; }
        public Oid AmopMethod { get; set; }
        public Oid AmopSortFamily { get; set; }
    }
}
