/*
 * Adds one AlterColumnNullability statement that sets the source-side nullability on every column
 * whose Nullable setting differs. The statement names the table being deployed to.
 */
using Comparison.Comparers.Cluster;
using Comparison.Difference;
using DatabaseObjects;
using Scripting;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;

public class AlterColumnNullabilityPlanner : IAlterPlanner<ITable>
{
    public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison.Comparison<ITable> tableComparison)
    {
        var columnDifferences = ScriptPlannerFunctions.FindColumnNullabilityDifferences(tableComparison);
        if (columnDifferences.Count() == 0)
        {
            return;
        }

        var table = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;

        var columnsToAlter = columnDifferences.Select(c =>
        {
            // First throws unless each returned column comparison holds a Nullable difference, so
            // the finder must return only such columns.
            var difference = c.Differences.First(d => d.DifferenceProperty == Comparison.DifferenceProperty.Nullable);

            return new ColumnNullableDifference()
            {
                Name = c.Name,
                Nullable = script.Direction == ScriptingDirection.DeployingToY
                    ? (bool)difference.XValue
                    : (bool)difference.YValue
            };
        });

        var scriptStatement = new ScriptStatement(StatementType.AlterColumnNullability,
            AlterColumnNullabilitySqlWriter.Write(table.SchemaName, table.Name, columnsToAlter.ToList()));

        script.AddScriptStatement(scriptStatement, table, tableComparison);
    }
}
