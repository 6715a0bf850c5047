/*
 * Holds one sequence's settings as 64-bit values (start, increment, bounds, cache and last value),
 * plus the cycle flag and type Oid.
 */
namespace Catalogs
{
    public struct PgSequence
    {
        public Oid SeqRelId { get; set; }
        public Oid SeqTypId { get; set; }
        public long SeqStart { get; set; }
        public long SeqIncrement { get; set; }
        public long SeqMax { get; set; }
        public long SeqMin { get; set; }
        public long SeqCache { get; set; }
        public bool SeqCycle { get; set; }
        public long SeqLastValue { get; set; }
    }
}
