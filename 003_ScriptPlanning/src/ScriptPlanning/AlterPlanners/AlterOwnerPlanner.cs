/*
 * Emits a table owner change when the two sides of a table comparison name different owners,
 * unless the options ask to ignore owners. The source side's owner is written against the target
 * table's schema and name.
 */
namespace ScriptPlanning
{
	using Comparison;
	using DatabaseObjects;
	using Scripting.Statements.Alter.Table;
	using Scripting.Statements.Create.Table;

	public class AlterOwnerPlanner : IAlterPlanner<ITable>
	{
		public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<ITable> tableComparison)
		{
			// IgnoreOwner suppresses the statement even when the owners differ.
			if (scriptingOptions.IgnoreOwner || tableComparison.X.Owner == tableComparison.Y.Owner)
				return;

			var targetTable = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
			var owner = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.X.Owner : tableComparison.Y.Owner;

			var alterTableStatement = new ScriptStatement(StatementType.AlterTableOwner,
				AlterTableOwnerSqlWriter.Write(targetTable.SchemaName, targetTable.Name, owner));

			script.AddScriptStatement(alterTableStatement, targetTable, tableComparison);
		}
	}
}
