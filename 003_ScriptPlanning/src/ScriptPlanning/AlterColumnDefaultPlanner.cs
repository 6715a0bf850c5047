/*
 * Collects column default changes for one table and adds a single AlterColumnDefault statement
 * naming the target table. Each entry carries the column name and the default text taken from the
 * source side.
 */
using Comparison.Comparers.Cluster;
using Comparison.Difference;
using DatabaseObjects;
using Scripting;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;

public class AlterColumnDefaultPlanner : IAlterPlanner<ITable>
{
    public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison.Comparison<ITable> tableComparison)
    {
        // A column qualifies only if its own comparison is Different and it has a Default
        // difference that is Different, OnlyInX or OnlyInY. The last two statuses cover a default
        // that exists on one side only.
        var columnDifferences = tableComparison.SubComparisons
            .Where(s => (s.ComparisonObjectType == ComparisonObjectType.Column
                         && s.Status() == Comparison.DiffStatus.Different
                         && s.Differences.Any(d =>
                             (d.Status == Comparison.DiffStatus.Different
                              || d.Status == Comparison.DiffStatus.OnlyInX
                              || d.Status == Comparison.DiffStatus.OnlyInY)
                             && d.DifferenceProperty == Comparison.DifferenceProperty.Default)));

        if (columnDifferences.Count() == 0)
        {
            return;
        }

        var table = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;

        var columnsToAlter = columnDifferences.Select(c =>
        {
            // The filter above guarantees that a Default difference exists, so First cannot throw
            // here.
            var difference = c.Differences
                .First(d => d.DifferenceProperty == Comparison.DifferenceProperty.Default);
            return new ColumnDefaultDifference()
            {
                Name = c.Name,
                Default = script.Direction == ScriptingDirection.DeployingToY
                    ? difference.XValue as string
                    : difference.YValue as string
            };
        });

        var scriptStatement = new ScriptStatement(StatementType.AlterColumnDefault,
            AlterColumnDefaultSqlWriter.Write(table.SchemaName, table.Name, columnsToAlter.ToList()));

        script.AddScriptStatement(scriptStatement, table, tableComparison);
    }
}
