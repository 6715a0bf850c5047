/*
 * Adds labels to an existing enum when some labels exist only on the source side of the
 * comparison. The script direction decides which side is the source. If any label would be
 * removed, the whole enum is skipped. Otherwise one ALTER statement is added per new label, each
 * tied to the target-side enum and the enum comparison.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Utils;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning
{
    using Comparison;
    public class AddEnumValuePlanner : IAlterPlanner<IEnum>
    {
        public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<IEnum> enumComparison)
        {
            // When deploying to Y, X is the source, so labels only in X are new and labels only in
            // Y would be dropped; deploying to X reverses both.
            var newStatus = script.Direction == ScriptingDirection.DeployingToY
                ? DiffStatus.OnlyInX
                : DiffStatus.OnlyInY;
            var droppedStatus = script.Direction == ScriptingDirection.DeployingToY
                ? DiffStatus.OnlyInY
                : DiffStatus.OnlyInX;

            var enumLabelsToAdd = enumComparison.SubComparisons.ToList().Where(s => s.ComparisonObjectType == ComparisonObjectType.EnumLabel && s.Status() == newStatus);
            
            // Returns with no statements when there is nothing to add or when any label would be
            // dropped.
            if (enumLabelsToAdd.Count() == 0 || enumComparison.SubComparisons.Any(s => s.ComparisonObjectType == ComparisonObjectType.EnumLabel && s.Status() == droppedStatus))
            {
                return;
            }

            IEnum enumObject = script.Direction == ScriptingDirection.DeployingToY ? enumComparison.Y : enumComparison.X;

            foreach (var enumLabel in enumLabelsToAdd.Select(e => e.XObject ?? e.YObject))
            {
                var scriptStatement = new ScriptStatement(
                    StatementType.AlterEnum, 
                    AddEnumValueSqlWriter.Write(enumObject.SchemaName, enumObject.Name, enumLabel.Name)
                );

                script.AddScriptStatement(scriptStatement, enumObject, enumComparison);
            }
        }
    }
}
