/*
 * Scripts a change to a table's WithOids setting when the two sides of a table comparison
 * disagree. The target table receives the source side's value. For example, deploying to Y with X
 * true and Y false writes a statement for Y with true.
 */
namespace ScriptPlanning
{
	using Comparison;
	using DatabaseObjects;
	using Scripting.Statements.Alter.Table;
	using Scripting.Statements.Create.Table;

	public class AlterWithOidsPlanner : IAlterPlanner<ITable>
	{
		public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<ITable> tableComparison)
		{
			if (tableComparison.X.WithOids == tableComparison.Y.WithOids)
				return;

			var targetTable = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
			var withOids = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.X.WithOids : tableComparison.Y.WithOids;

			var statement = new ScriptStatement(StatementType.AlterTableOids,
				AlterTableOidsSqlWriter.Write(targetTable.SchemaName, targetTable.Name, withOids));

			script.AddScriptStatement(statement, targetTable, tableComparison);
		}
	}
}
