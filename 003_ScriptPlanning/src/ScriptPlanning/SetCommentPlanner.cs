/*
 * Emits a single statement that sets a table's comment when the two compared tables' comments
 * differ, aimed at the side being deployed to.
 */
using DatabaseObjects;
using Scripting;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;

using Comparison;

/// <summary>
/// ScriptPlanner for comparisons with differences in COMMENT
/// </summary>
public class SetCommentPlanner : IAlterPlanner<ITable>
{
	public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<ITable> tableComparison)
	{
		// Compares the two comment values directly instead of searching the difference list.
		var hasCommentDifference = tableComparison.X.Comment != tableComparison.Y.Comment;

		if (!hasCommentDifference) return;

		var table = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
		// The comment comes from the side opposite the target table: X when deploying to Y,
		// otherwise Y.
		var comment = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.X.Comment : tableComparison.Y.Comment;

		var scriptStatement = new ScriptStatement(
			StatementType.ObjectComment,
			SetCommentSqlWriter.Write(table.SchemaName, table.Name, KeyWords.TABLE.DisplayName, comment));

		script.AddScriptStatement(scriptStatement, table, tableComparison);
	}
}
