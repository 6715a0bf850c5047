/*
 * Holds one column's comparison status with its X and Y values.
 */
namespace DataCompare
{
	public class DataColumnDifference
	{
		public DataDiffStatus DataDiffStatus { get; set; }
		public object XValue { get; set; }
		public object YValue { get; set; }
	}
}
