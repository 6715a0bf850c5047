using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace ScriptPlanning;

using Comparison;

/// <summary>
/// Several finders subtract another finder's results with Except, so one column or key is not
/// matched by two categories.
/// </summary>
internal static class ScriptPlannerFunctions
{
	/// <summary>
	/// Foreign key subcomparisons whose only differences are <see cref="DifferenceProperty.Deferrable"/>
	/// and <see cref="DifferenceProperty.InitiallyDeferred"/>, which can be altered in place.
	/// </summary>
	public static List<Comparison> FindAlterableForeignKeys(Comparison<ITable> tableComparison)
	{
		// All checks the property of every recorded difference, whatever its status. Any recorded
		// entry for another property moves the key to drop and create.
		var constraints = tableComparison.SubComparisons
			.Where(s => s.ComparisonObjectType == ComparisonObjectType.ForeignKeyConstraint
				&& s.Status() == DiffStatus.Different
				&& s.Differences.All(d => d.DifferenceProperty == DifferenceProperty.Deferrable
					|| d.DifferenceProperty == DifferenceProperty.InitiallyDeferred));

		return constraints.ToList();
	}

	public static List<Comparison> FindDropCreateForeignKeys(Comparison<ITable> tableComparison)
	{
		// all constraints that are different
		var allDifferent = tableComparison.SubComparisons
			.Where(s => s.ComparisonObjectType == ComparisonObjectType.ForeignKeyConstraint
				&& s.Status() == DiffStatus.Different)
			.ToList();

		var alterable = FindAlterableForeignKeys(tableComparison);

		// don't alter these constraints
		return allDifferent.Except(alterable).ToList();
	}

	/// <summary>
	/// Table subcomparisons for <see cref="DifferenceProperty.IdentityCol"/> subcomparisons.
	/// </summary>
	public static List<Comparison> FindColumnIdentityColDifferences(Comparison<ITable> tableComparison)
	{
		var columns = tableComparison.SubComparisons
			.Where(s => s.ComparisonObjectType == ComparisonObjectType.Column && s.Differences.Any(d => d.Status == DiffStatus.Different && d.DifferenceProperty == DifferenceProperty.IdentityCol));

		return columns.ToList();
	}

	public static List<Comparison> FindColumnNullabilityDifferences(Comparison<ITable> tableComparison)
	{
		var columns = tableComparison.SubComparisons
			.Where(s => s.ComparisonObjectType == ComparisonObjectType.Column && s.Differences.Any(d => d.Status == DiffStatus.Different && d.DifferenceProperty == DifferenceProperty.Nullable));

		// don't set null on serial columns
		return columns.Except(FindColumnDataTypeSerialDifferences(tableComparison)).ToList();
	}

	/// <summary>
	/// Table subcomparisons for <see cref="DifferenceProperty.ColumnDatatype"/> subcomparisons
	/// that don't fall into other categories.
	/// </summary>
	public static List<Comparison> FindColumnDataTypeDifferences(Comparison<ITable> tableComparison)
	{
		var subComparisons = tableComparison.SubComparisons
			.Where(s => s.ComparisonObjectType == ComparisonObjectType.Column && s.Differences.Any(d => d.Status == DiffStatus.Different && d.DifferenceProperty == DifferenceProperty.ColumnDatatype));

		// don't alter data type of identity or serial columns
		return subComparisons
				.Except(FindColumnIdentityColDifferences(tableComparison))
				.Except(FindColumnDataTypeSerialDifferences(tableComparison))
				.ToList();
	}

	public static List<Comparison> FindColumnDataTypePrecisionDifferences(Comparison<ITable> tableComparison)
	{
		// A difference in any one of Precision, HasPrecision or Scale selects the column.
		var subComparisons = tableComparison.SubComparisons
			.Where(s => s.ComparisonObjectType == ComparisonObjectType.Column
				&& s.Differences.Any(
					d => d.Status == DiffStatus.Different
					&& (d.DifferenceProperty == DifferenceProperty.Precision
						|| d.DifferenceProperty == DifferenceProperty.HasPrecision
						|| d.DifferenceProperty == DifferenceProperty.Scale)));

		return subComparisons.ToList();
	}

	/// <summary>
	/// X side is serial and Y side is not serial.
	/// </summary>
	internal static List<Comparison> FindColumnDataTypeSerialDifferences(Comparison<ITable> tableComparison)
	{
		var subComparisons = tableComparison.SubComparisons
			.Where(s => s.ComparisonObjectType == ComparisonObjectType.Column && s.Differences.Any(d => d.Status == DiffStatus.Different && d.DifferenceProperty == DifferenceProperty.ColumnDatatype))
			.Where(d => (d.XObject as IColumn)!.IsSerial && !(d.YObject as IColumn)!.IsSerial);

		return subComparisons.ToList();
	}
}
