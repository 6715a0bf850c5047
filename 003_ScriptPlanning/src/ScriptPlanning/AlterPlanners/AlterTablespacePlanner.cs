/*
 * Moves a table to the source side's tablespace when the two sides of a table comparison differ in
 * tablespace. Deploying to Y alters Y's table to use X's tablespace, and the other direction swaps
 * the roles. Equal tablespaces add nothing.
 */
namespace ScriptPlanning
{
	using Comparison;
	using DatabaseObjects;
	using Scripting.Statements.Alter.Table;
	using Scripting.Statements.Create.Table;

	public class AlterTablespacePlanner : IAlterPlanner<ITable>
	{
		public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<ITable> tableComparison)
		{
			if (tableComparison.X.Tablespace == tableComparison.Y.Tablespace)
				return;

			var targetTable = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
			var tablespace = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.X.Tablespace : tableComparison.Y.Tablespace;

			var statement = new ScriptStatement(StatementType.AlterTableTablespace,
				AlterTableTablespaceSqlWriter.Write(targetTable.SchemaName, targetTable.Name, tablespace));

			script.AddScriptStatement(statement, targetTable, tableComparison);
		}
	}
}
