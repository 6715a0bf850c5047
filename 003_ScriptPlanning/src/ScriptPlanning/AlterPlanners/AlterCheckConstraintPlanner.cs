/*
 * Scripts changes to check constraints whose definitions differ between the two sides of a table
 * comparison. Plan gathers each check-constraint sub-comparison with status Different. If there is
 * at least one, it writes a single statement for the target table from two parallel lists of
 * constraint objects.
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

	public class AlterCheckConstraintPlanner : IAlterPlanner<ITable>
	{
		public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<ITable> tableComparison)
		{
			var alteredCheckConstraintComparisons = FindDifferentCheckConstraints(tableComparison, script.Direction);

			if (alteredCheckConstraintComparisons.Count() == 0)
				return;

			var targetTable = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
			// The first list holds the target side's current versions and the second the source
			// side's wanted versions, built from the same sequence, so index i in both refers to
			// the same constraint.
			var alterCheckConstraintStatement = new ScriptStatement(StatementType.AlterCheckConstraint, AlterCheckConstraintSqlWriter.Write(targetTable.SchemaName, targetTable.Name,
				alteredCheckConstraintComparisons.Select(d => (script.Direction == ScriptingDirection.DeployingToY ? d.YObject : d.XObject) as ICheckConstraint).ToList(),
				alteredCheckConstraintComparisons.Select(d => (script.Direction == ScriptingDirection.DeployingToY ? d.XObject : d.YObject) as ICheckConstraint).ToList()));

			script.AddScriptStatement(alterCheckConstraintStatement, targetTable, tableComparison);
		}

		private List<Comparison> FindDifferentCheckConstraints(Comparison<ITable> tableComparison, ScriptingDirection direction)
		{
			// Constraints present on only one side have another status and are not matched here.
			return tableComparison.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.CheckConstraint && s.Status() == DiffStatus.Different).ToList()!;
		}
	}
}
