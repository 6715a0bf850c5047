namespace DataCompare
{
	/// <summary>
	/// Only non-identical rows count toward MaxRowDifferencesPerTable; zero or negative disables
	/// the limit.
	/// </summary>
	public class DataCompareOptions
	{
		/// <summary>When true, a pairing key includes the schema name (Schema.Name) instead of just the name.</summary>
		public bool IncludeSchemaNameWhenPairingObjects { get; set; } = false;
		/// <summary>Stop streaming a table's differences after this many (0 = unlimited). Guards against fully-diverged tables flooding the UI/memory.</summary>
		public int MaxRowDifferencesPerTable { get; set; } = 1000000;
	}
}
