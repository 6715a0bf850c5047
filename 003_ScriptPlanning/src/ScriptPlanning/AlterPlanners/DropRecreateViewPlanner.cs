/*
 * Rebuilds a view whose columns differ in any way between the two sides. It scripts a drop of the
 * target view followed by a create of the source view. No statements are added when the view has
 * no column sub-comparisons or when all of them are Identical.
 */
namespace ScriptPlanning
{
	using System.Linq;
	using Comparison;
	using Comparison.Comparers.Cluster;
	using DatabaseObjects;
	using Scripting;
	using Scripting.Statements.Create.Table;

	public class DropRecreateViewPlanner : IAlterPlanner<IView>
	{
		public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<IView> viewComparison)
		{
			var columnComparisons = viewComparison.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.Column);

			if (columnComparisons.Count() == 0 || columnComparisons.All(s => s.Status() == DiffStatus.Identical))
				return;

			var viewToDrop = script.Direction == ScriptingDirection.DeployingToY ? viewComparison.Y : viewComparison.X;
			var viewToCreate = script.Direction == ScriptingDirection.DeployingToY ? viewComparison.X : viewComparison.Y;

			// The drop is added before the create. Both statements are registered against the view
			// to be created rather than the dropped one.
			var dropViewStatement = new ScriptStatement(new DropObjectStatement<IView>(KeyWords.VIEW).Build(viewToDrop), StatementType.DropView);
			script.AddScriptStatement(dropViewStatement, viewToCreate, viewComparison);

			var createViewStatement = new ScriptStatement(new CreateViewStatement(scriptingOptions, false).Build(viewToCreate), StatementType.CreateView);
			script.AddScriptStatement(createViewStatement, viewToCreate, viewComparison);
		}
	}
}
