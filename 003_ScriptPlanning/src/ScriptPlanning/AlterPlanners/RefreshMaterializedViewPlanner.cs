/*
 * Scripts a refresh of a materialized view when its WithData flag differs between the two sides.
 * The source side's flag is passed to the writer with the target view's schema and name. For
 * example, deploying to Y with X true and Y false writes the refresh with true.
 */
namespace ScriptPlanning
{
	using Comparison;
	using DatabaseObjects;
	using Scripting.Statements.Alter.Table;
	using Scripting.Statements.Create.Table;

	public class RefreshMaterializedViewPlanner : IAlterPlanner<IMaterializedView>
	{
		public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<IMaterializedView> mViewComparison)
		{
			if (mViewComparison.X.WithData == mViewComparison.Y.WithData)
				return;

			var targetView = script.Direction == ScriptingDirection.DeployingToY ? mViewComparison.Y : mViewComparison.X;
			var withData = script.Direction == ScriptingDirection.DeployingToY ? mViewComparison.X.WithData : mViewComparison.Y.WithData;

			var statement = new ScriptStatement(StatementType.RefreshMaterializedView,
				RefreshMaterializedViewSqlWriter.Write(targetView.SchemaName, targetView.Name, withData));

			script.AddScriptStatement(statement, targetView, mViewComparison);
		}
	}
}
