using DatabaseObjects;
using System.Collections.Generic;

namespace DataCompare
{
	//temp class with information needed to compare source to target objects
	public class DataComparable
	{
		public int Id { get; set; }
		public IRelation XObject { get; set; }
		public IRelation YObject { get; set; }
		/// <summary>
		/// X and Y sort columns are paired by position and must name the same key in the same
		/// order.
		/// </summary>
		public List<ColumnName> XSortColumns { get; set; }
		public List<ColumnName> YSortColumns { get; set; }
		public bool IgnoreNewRows { get; set; }
		public bool IgnoreDifferentRows { get; set; }

		//defaults
		public List<string> ExcludeColumns { get; set; } = new List<string>();
		public bool IgnoreDeletedRows { get; set; }
		public bool IgnoreIdenticalRows { get; set; } = true;

		// Kind of object compared: "view" marks the comparison as a view, anything else as a table.
		public string SourceType { get; set; } = "table";

		// CSV source settings (used when the corresponding file path is set)
		public string XCsvFilePath { get; set; }
		public string YCsvFilePath { get; set; }
		/// <summary>
		/// A null delimiter falls back to a comma when the file is opened.
		/// </summary>
		public string XCsvDelimiter { get; set; } = ",";
		public string YCsvDelimiter { get; set; } = ",";
		public bool XCsvHasHeader { get; set; } = true;
		public bool YCsvHasHeader { get; set; } = true;
	}
}
