/*
 * Finds columns whose statistics setting differs and turns them into a single
 * AlterColumnStatistics statement for the target table. FindColumnsToAlter converts each
 * difference into a name and value pair taken from the side being deployed from.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;

public class AlterColumnStatisticsPlanner : IAlterPlanner<ITable>
{
    public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison.Comparison<ITable> tableComparison)
    {
        // The list is built once, so the Count check below does not enumerate the sub-comparisons
        // again.
        var columnDifferences = FindColumnDifferences(tableComparison);

        if (columnDifferences.Count() == 0)
        {
            return;
        }

        var columnsToAlter = FindColumnsToAlter(columnDifferences, script.Direction);


        var table = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
        var scriptStatement = new ScriptStatement(StatementType.AlterColumnStatistics,
            AlterColumnStatisticsSqlWriter.Write(table.SchemaName, table.Name, columnsToAlter.ToList()));

        script.AddScriptStatement(scriptStatement, table, tableComparison);
    }

    /// <summary>
    /// Unlike the other column planners, this filter does not check the column's overall status.
    /// Any column comparison holding a Statistics difference with status Different qualifies.
    /// </summary>
    private List<Comparison.Comparison> FindColumnDifferences(Comparison.Comparison<ITable> tableComparison)
    {
        return
            tableComparison.SubComparisons
                .Where(s => (s.ComparisonObjectType == ComparisonObjectType.Column
                             && s.Differences
                                 .Any(d =>
                                     d.Status == Comparison.DiffStatus.Different &&
                                     d.DifferenceProperty == Comparison.DifferenceProperty.Statistics)))
                .ToList();
    }

    /// <summary>
    /// The method is public and takes the direction explicitly, so callers can convert differences
    /// without a ScriptPlan.
    /// </summary>
    public List<ColumnStatisticsDifference> FindColumnsToAlter(IEnumerable<Comparison.Comparison> columnDifferences,
        ScriptingDirection direction)
    {
        return columnDifferences.Select(c =>
        {
            // Every column passed in must have a Statistics difference, or First throws.
            var difference = c.Differences.First(d => d.DifferenceProperty == Comparison.DifferenceProperty.Statistics);
            return new ColumnStatisticsDifference()
            {
                Name = c.Name,
                Statistics = direction == ScriptingDirection.DeployingToY
                    ? Convert.ToInt64(difference.XValue)
                    : Convert.ToInt64(difference.YValue)
            };
        }).ToList();
    }
}
