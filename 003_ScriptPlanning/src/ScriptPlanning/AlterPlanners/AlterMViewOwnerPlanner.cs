/*
 * Emits one statement giving a materialized view the other side's owner, unless owners are
 * ignored, already equal, or the query differs.
 */
namespace ScriptPlanning
{
	using Comparison;
	using DatabaseObjects;
	using Scripting.Statements.Alter.Table;
	using Scripting.Statements.Create.Table;

	public class AlterMViewOwnerPlanner : IAlterPlanner<IMaterializedView>
	{
		public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<IMaterializedView> mViewComparison)
		{
			// A changed query rebuilds the view (AlterMViewQueryPlanner), and its CREATE sets the owner
			if (scriptingOptions.IgnoreOwner || mViewComparison.X.Owner == mViewComparison.Y.Owner
				|| mViewComparison.Differences.Any(d => d.DifferenceProperty == DifferenceProperty.Query && d.Status == DiffStatus.Different))
				return;

			// The deploy target is altered and takes the source's owner: deploying to Y writes X's
			// owner onto Y's view, otherwise Y's owner onto X's view.
			var targetView = script.Direction == ScriptingDirection.DeployingToY ? mViewComparison.Y : mViewComparison.X;
			var owner = script.Direction == ScriptingDirection.DeployingToY ? mViewComparison.X.Owner : mViewComparison.Y.Owner;

			var statement = new ScriptStatement(StatementType.AlterMaterializedViewOwner,
				AlterMaterializedViewOwnerSqlWriter.Write(targetView.SchemaName, targetView.Name, owner));

			// The statement is recorded against the target view and this comparison.
			script.AddScriptStatement(statement, targetView, mViewComparison);
		}
	}
}
