/*
 * Drops foreign key constraints that exist on only the target side of a table comparison, since
 * the source lacks them. Plan picks the matching sub-comparisons and reads each constraint's name
 * from the target-side object. It then writes one drop statement listing all those names for the
 * target table.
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

	public class DropForeignKeyConstraintPlanner : IAlterPlanner<ITable>
	{
		public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<ITable> tableComparison)
		{
			var deletedFkConstraintComparisons = FindDeletedFkConstraints(tableComparison, script.Direction);

			if (deletedFkConstraintComparisons.Count() == 0)
				return;

			var targetTable = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
			// The null-forgiving operator relies on each ForeignKeyConstraint sub-comparison
			// holding an IForeignKeyConstraint on the target side.
			var dropFkConstraintStatement = new ScriptStatement(StatementType.DropFkConstraint, DropConstraintSqlWriter.Write(targetTable.SchemaName, targetTable.Name,
				deletedFkConstraintComparisons.Select(d => ((script.Direction == ScriptingDirection.DeployingToY ? d.YObject : d.XObject) as IForeignKeyConstraint)!.Name).ToList()));
			
			script.AddScriptStatement(dropFkConstraintStatement, targetTable, tableComparison);
		}

		private List<Comparison> FindDeletedFkConstraints(Comparison<ITable> tableComparison, ScriptingDirection direction)
		{
			// The status is the mirror of the add case: deploying to Y, a constraint found only in
			// Y is one the target has and the source does not.
			return tableComparison.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.ForeignKeyConstraint &&
				s.Status() == (direction == ScriptingDirection.DeployingToY ? DiffStatus.OnlyInY : DiffStatus.OnlyInX)).ToList()!;
		}
	}
}
