/*
 * Runs a fixed set of per-object alter planners over each comparison of type T that
 * ObjectsToBeAltered yields for the script. For each comparison every planner runs in constructor
 * order, so all statements for one object are added before the next object's.
 */
namespace ScriptPlanning
{
	using System.Collections.Generic;
	using DatabaseObjects;
	using Scripting.Statements.Create.Table;

	public class AlterPlanner<T> : Planner where T : INameable
	{
		private List<IAlterPlanner<T>> AlterPlanners { get; }

		public AlterPlanner(params IAlterPlanner<T>[] alterPlanners)
		{
			// The params array is copied into a new list.
			AlterPlanners = new List<IAlterPlanner<T>>(alterPlanners);
		}
		public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
		{
			foreach (var objectComparison in ObjectsToBeAltered<T>(script))
				foreach (var objectPlanner in AlterPlanners)
					objectPlanner.Plan(script, scriptingOptions, objectComparison);
		}
	}
}
