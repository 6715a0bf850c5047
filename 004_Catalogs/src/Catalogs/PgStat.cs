/*
 * Holds statistics for one column named by schema, table and column, with fractions and
 * correlation as decimals and frequency lists as float arrays.
 */
namespace Catalogs
{
    public struct PgStat
    {
        public string SchemaName { get; set; }
        public string TableName { get; set; }
        public string AttName { get; set; }
        public bool Inherited { get; set; }
        public decimal Null_Frac { get; set; }
        public int Avg_Width { get; set; }
        public decimal N_Distinct { get; set; }
        /// <summary>
        /// The value lists are single strings, while the matching frequency lists are float arrays.
        /// </summary>
        public string Most_Common_Vals { get; set; }
        public float[] Most_Common_Freqs { get; set; }
        public string Histogram_Bounds { get; set; }
        public decimal Correlation { get; set; }
        public string Most_Common_Elems { get; set; }
        public float[] Most_Common_Elem_Freqs { get; set; }
        public float[] Elem_Count_Histogram { get; set; }
    }
}
