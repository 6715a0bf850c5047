using Comparison.Comparers.Cluster;
using DatabaseObjects;
using System.Collections.Generic;
using System.Linq;

namespace DataCompare
{
	public class DataComparison
	{
		public ComparisonObjectType ComparisonObjectType { get; set; }
		public IRelation XObject { get; set; }
		public IRelation YObject { get; set; }
		/// <summary>
		/// Falls back to the Y object's name, then to empty when both objects are null.
		/// </summary>
		public string Name => XObject?.Name ?? YObject?.Name ?? string.Empty;
		public DataDiffStatus DataDiffStatus { get; set; }
		/// <summary>True when MaxRowDifferencesPerTable was hit and the diff stream stopped early; the listed differences are real but the comparison is incomplete.</summary>
		public bool DiffLimitExceeded { get; set; }
		/// <summary>
		/// Counts rows up to the point the stream stopped, whether by limit or by cancellation.
		/// </summary>
		public DataDiffStatistics Statistics { get; set; }
		/// <summary>The actual SELECT command executed against the X (first) object's target dataset, captured at execution time.</summary>
		public string XSelectStatement { get; set; }
		/// <summary>The actual SELECT command executed against the Y (second) object's target dataset, captured at execution time.</summary>
		public string YSelectStatement { get; set; }
		/// <summary>
		/// One pair per column present on both sides, with excluded columns removed.
		/// </summary>
		public List<PairedColumn> PairedColumns { get; set; }
		public List<string> XSortColumns { get; set; }
		public List<ColumnInfo> YSelectColumns { get; set; }
		public List<ColumnInfo> XSelectColumns { get; set; }
		public List<string> YSortColumns { get; set; }
	}

	/// <summary>
	/// Pairs of columns from X and Y objects
	/// </summary>
	public class PairedColumn
	{
		public ColumnInfo XColumn { get; set; }
		public ColumnInfo YColumn { get; set; }
	}

	/// <summary>
	/// Statistics about data differences
	/// </summary>
	public class DataDiffStatistics
	{
		/// <summary>
		/// Each counter counts rows, not column values.
		/// </summary>
		public int OnlyInX { get; set; }
		public int OnlyInY { get; set; }
		public int Identical { get; set; }
		public int Different { get; set; }
	}

}
