/*
 * Adds check constraints that exist on only the source side of a table comparison to the target
 * table, as one statement. Plan filters the table's sub-comparisons by direction and takes each
 * one's source-side object. It then discards any object that is not a check constraint and passes
 * the rest, with the target table's schema and name, to the SQL writer.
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

	public class AddCheckConstraintsPlanner : IAlterPlanner<ITable>
	{
		public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<ITable> tableComparison)
		{
			var newCheckConstraintComparisons = FindNewCheckConstraints(tableComparison, script.Direction);
			// When deploying to Y the new constraint sits on X, so XObject is taken; deploying the
			// other way takes YObject.
			var newCheckConstraints = newCheckConstraintComparisons.Select(d => (script.Direction == ScriptingDirection.DeployingToY ? d.XObject : d.YObject) as ICheckConstraint).ToList();
			newCheckConstraints = newCheckConstraints.Where(c => c != null).ToList()!;

			// If every matched object failed the cast, the empty list means no statement is added.
			if (newCheckConstraints.Count() == 0)
				return;

			var targetTable = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
			var addCheckConstraintStatement = new ScriptStatement(StatementType.AddCheckConstraint, AddCheckConstraintSqlWriter.Write(targetTable.SchemaName, targetTable.Name, newCheckConstraints));

			script.AddScriptStatement(addCheckConstraintStatement, targetTable, tableComparison);
		}

		private List<Comparison> FindNewCheckConstraints(Comparison<ITable> tableComparison, ScriptingDirection direction)
		{
			return tableComparison.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.CheckConstraint &&
				s.Status() == (direction == ScriptingDirection.DeployingToY ? DiffStatus.OnlyInX : DiffStatus.OnlyInY)).ToList()!;
		}
	}
}
