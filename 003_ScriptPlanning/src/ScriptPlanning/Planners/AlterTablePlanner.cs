/*
 * Runs each table alter planner, in the order passed to the constructor, over every table
 * comparison that ObjectsToBeAltered yields for the script. All of one table's statements are
 * added before moving to the next table.
 */
namespace ScriptPlanning
{
	using DatabaseObjects;
	using Scripting.Statements.Create.Table;

	public class AlterTablePlanner : Planner
	{
		private readonly IAlterPlanner<ITable>[] m_AlterTablePlanners;

		public AlterTablePlanner(params IAlterPlanner<ITable>[] alterTablePlanners)
		{
			// The array is kept as passed, not copied.
			m_AlterTablePlanners = alterTablePlanners;
		}

		public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
		{
			foreach (var tableComparison in ObjectsToBeAltered<ITable>(script))
				foreach (var alterTablePlanner in m_AlterTablePlanners)
					alterTablePlanner.Plan(script, scriptingOptions, tableComparison);
		}
	}
}
