/*
 * Drops unique constraints that exist on only the target side of a table comparison. Plan picks
 * those sub-comparisons by a direction-dependent status and reads each constraint name from the
 * target-side object. It then writes a single drop statement naming them all for the target table.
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

	public class DropUniqueConstraintPlanner : IAlterPlanner<ITable>
	{
		public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<ITable> tableComparison)
		{
			var deletedUniqueConstraintComparisons = FindDeletedUniqueConstraints(tableComparison, script.Direction);

			if (deletedUniqueConstraintComparisons.Count() == 0)
				return;

			var targetTable = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
			// The null-forgiving operator assumes each UniqueConstraint sub-comparison holds an
			// IUniqueConstraint on the target side.
			var dropUniqueConstraintStatement = new ScriptStatement(StatementType.DropUniqueConstraint, DropConstraintSqlWriter.Write(targetTable.SchemaName, targetTable.Name,
				deletedUniqueConstraintComparisons.Select(d => ((script.Direction == ScriptingDirection.DeployingToY ? d.YObject : d.XObject) as IUniqueConstraint)!.Name).ToList()));

			script.AddScriptStatement(dropUniqueConstraintStatement, targetTable, tableComparison);
		}

		private List<Comparison> FindDeletedUniqueConstraints(Comparison<ITable> tableComparison, ScriptingDirection direction)
		{
			// Deploying to Y, status OnlyInY marks a constraint the target has but the source
			// lacks; deploying to X the check is OnlyInX.
			return tableComparison.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.UniqueConstraint &&
				s.Status() == (direction == ScriptingDirection.DeployingToY ? DiffStatus.OnlyInY : DiffStatus.OnlyInX)).ToList()!;
		}
	}
}
