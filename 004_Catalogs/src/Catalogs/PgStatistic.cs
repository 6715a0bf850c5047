/*
 * Holds raw statistics for one column of one relation: null fraction, width and distinct estimate,
 * plus five numbered statistic slots.
 */
namespace Catalogs
{
    public struct PgStatistic
    {
        public Oid StaRelId { get; set; }
        public short StaAttNum { get; set; }
        public bool StaInherit { get; set; }
        public float StaNullFrac { get; set; }
        public int StaWidth { get; set; }
        public float StaDistinct { get; set; }
        /// <summary>
        /// Fields share the suffixes 1 to 5, and the kind, operator, numbers and values with the
        /// same suffix form one slot, so changing a slot means touching four fields.
        /// </summary>
        public short StaKind1 { get; set; }
        public short StaKind2 { get; set; }
        public short StaKind3 { get; set; }
        public short StaKind4 { get; set; }
        public short StaKind5 { get; set; }
        public Oid StaOp1 { get; set; }
        public Oid StaOp2 { get; set; }
        public Oid StaOp3 { get; set; }
        public Oid StaOp4 { get; set; }
        public Oid StaOp5 { get; set; }
        public float[] StaNumbers1 { get; set; }
        public float[] StaNumbers2 { get; set; }
        public float[] StaNumbers3 { get; set; }
        public float[] StaNumbers4 { get; set; }
        public float[] StaNumbers5 { get; set; }
        /// <summary>
        /// The StaValues fields are single strings, while the StaNumbers fields are float arrays.
        /// </summary>
        public string StaValues1 { get; set; }
        public string StaValues2 { get; set; }
        public string StaValues3 { get; set; }
        public string StaValues4 { get; set; }
        public string StaValues5 { get; set; }
    }
}
