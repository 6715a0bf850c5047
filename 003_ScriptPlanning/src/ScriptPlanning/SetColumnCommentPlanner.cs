/*
 * Emits one comment-setting statement for each column whose comment differs between the two
 * compared tables. Each statement targets the table on the side being deployed to and takes the
 * new comment from the other side.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;

using Comparison;

/// <summary>
/// ScriptPlanner for Column subcomparisons with differences in COMMENT
/// </summary>
public class SetColumnCommentPlanner : IAlterPlanner<ITable>
{
	public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<ITable> tableComparison)
	{
		var columnComparisons = FindColumnsWithDifferentComment(tableComparison);
		// Returns before any table is picked, so a table with no differing column comments adds
		// nothing to the plan.
		if (columnComparisons.Count == 0) return;

		var table = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;

		foreach (var columnComparison in columnComparisons)
		{
			// When deploying to Y, the Y column is the one altered and the X column supplies the
			// comment; otherwise the roles swap.
			var column = script.Direction == ScriptingDirection.DeployingToY ? columnComparison.YObject : columnComparison.XObject;
			var comment = script.Direction == ScriptingDirection.DeployingToY ? columnComparison.XObject.Comment : columnComparison.YObject.Comment;

			var scriptStatement = new ScriptStatement(
				StatementType.ObjectComment,
				SetColumnCommentSqlWriter.Write(table.SchemaName, table.Name, column!.Name, comment));

			// The statement is registered against the altered column and its own subcomparison,
			// not the table.
			script.AddScriptStatement(scriptStatement, column, columnComparison);
		}
	}

	/// <summary>
	/// Column subcomparisons with an <see cref="IDifference"/> where <see cref="IDifference.DifferenceProperty"/>
	/// is <see cref="DifferenceProperty.Comment"/> and the status is different
	/// </summary>
	private List<Comparison> FindColumnsWithDifferentComment(Comparison<ITable> tableComparison)
	{
		// Only Column subcomparisons that hold a Comment difference with status Different qualify,
		// so comment entries with any other status are skipped.
		return tableComparison.SubComparisons
			.Where(s => s.ComparisonObjectType == ComparisonObjectType.Column
				&& s.Differences
					.Any(d => d.DifferenceProperty == DifferenceProperty.Comment && d.Status == DiffStatus.Different))
			.ToList();
	}
}
