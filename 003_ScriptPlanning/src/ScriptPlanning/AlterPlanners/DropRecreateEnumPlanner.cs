/*
 * Replaces an enum type by dropping the target version and creating the source version when any
 * label exists on only the target side. Labels found only on the source side, or other label
 * differences on their own, do not trigger the rebuild. The combined statement is built from both
 * enums and registered against the enum to be created.
 */
namespace ScriptPlanning
{
	using System.Linq;
	using Comparison;
	using Comparison.Comparers.Cluster;
	using DatabaseObjects;
	using Scripting.Differences.Interfaces;
	using Scripting.Statements.Create.Table;

	public class DropRecreateEnumPlanner : IAlterPlanner<IEnum>
	{
		public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<IEnum> enumComparison)
		{
			var enumLabelComparisons = enumComparison.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.EnumLabel);
			// Deploying to Y, a label only in Y would be lost. For example, X with labels a,b and
			// Y with a,b,c gives c status OnlyInY and forces the drop and recreate.
			var droppedStatus = script.Direction == ScriptingDirection.DeployingToY ? DiffStatus.OnlyInY : DiffStatus.OnlyInX;

			if (enumLabelComparisons.Count() == 0 || !enumLabelComparisons.Any(s => s.Status() == droppedStatus))
				return;

			var enumToDrop = script.Direction == ScriptingDirection.DeployingToY ? enumComparison.Y : enumComparison.X;
			var enumToCreate = script.Direction == ScriptingDirection.DeployingToY ? enumComparison.X : enumComparison.Y;

			var dropRecreateEnumStatement = new ScriptStatement(new DropRecreateEnumStatement(scriptingOptions).Build(new DropAndRecreateEnum
			{
				EnumToDrop = enumToDrop,
				EnumToCreate = enumToCreate
			}), StatementType.DropCreateEnum);

			script.AddScriptStatement(dropRecreateEnumStatement, enumToCreate, enumComparison);
		}
	}
}
