/*
 * Scripts changes to unique constraints whose definitions differ between the two sides of a table
 * comparison. Plan collects each unique-constraint sub-comparison with status Different. If any
 * exist, it hands the writer two parallel lists and the scripting options, and the writer's result
 * becomes one statement for the target table.
 */
namespace ScriptPlanning
{
	using System.Collections.Generic;
	using System.Linq;
	using Comparison;
	using Comparison.Comparers.Cluster;
	using DatabaseObjects;
	using Scripting.Statements.Alter.Table;
	using Scripting.Statements.Create.Table;

	public class AlterUniqueConstraintPlanner : IAlterPlanner<ITable>
	{
		public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<ITable> tableComparison)
		{
			var alteredUniqueConstraintComparisons = FindDifferentUniqueConstraints(tableComparison, script.Direction);

			if (alteredUniqueConstraintComparisons.Count() == 0)
				return;

			var targetTable = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
			// The first list is the target side's current constraints and the second the source
			// side's wanted ones, both built from the same sequence, so entry i in each is the
			// same constraint.
			var alterUniqueConstraintStatement = new ScriptStatement(StatementType.AlterUniqueConstraint, AlterUniqueConstraintSqlWriter.Write(targetTable.SchemaName, targetTable.Name,
				alteredUniqueConstraintComparisons.Select(d => (script.Direction == ScriptingDirection.DeployingToY ? d.YObject : d.XObject) as IUniqueConstraint).ToList(),
				alteredUniqueConstraintComparisons.Select(d => (script.Direction == ScriptingDirection.DeployingToY ? d.XObject : d.YObject) as IUniqueConstraint).ToList(),
				scriptingOptions));

			script.AddScriptStatement(alterUniqueConstraintStatement, targetTable, tableComparison);
		}

		private List<Comparison> FindDifferentUniqueConstraints(Comparison<ITable> tableComparison, ScriptingDirection direction)
		{
			// Only Different entries match; constraints on just one side are left out of this
			// statement.
			return tableComparison.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.UniqueConstraint && s.Status() == DiffStatus.Different).ToList()!;
		}
	}
}
