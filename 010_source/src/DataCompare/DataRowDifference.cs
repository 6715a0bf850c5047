/*
 * Holds a row's status plus its per-column differences in a get-only list.
 */
using System.Collections.Generic;
namespace DataCompare
{
	public class DataRowDifference
	{
		public DataDiffStatus DataDiffStatus { get; set; }
		public IList<DataColumnDifference> ColumnDifferences { get; } = new List<DataColumnDifference>();
	}
}
