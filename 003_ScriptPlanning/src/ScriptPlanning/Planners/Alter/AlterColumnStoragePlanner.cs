/*
 * Plans an AlterColumnStorage statement for columns whose storage setting differs between the two
 * tables. First FindColumnDifferences keeps column sub-comparisons with a Storage difference. Then
 * FindColumnsToAlter narrows that list and turns each entry into a name and storage pair taken
 * from the source side. Each of the two steps can leave nothing, and the method returns early in
 * either case, so no empty statement is added.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;
using Utils;

namespace ScriptPlanning;

using Comparison;

public class AlterColumnStoragePlanner : IAlterPlanner<ITable>
{
    public void Plan(
        ScriptPlan script,
        ScriptingOptions scriptingOptions,
        Comparison<ITable> tableComparison)
    {
        var columnDifferences = FindColumnDifferences(tableComparison);

        if (columnDifferences.Count() == 0)
        {
            return;
        }

        // This second check is needed because FindColumnsToAlter can drop every candidate. For
        // example, every column may have a changed data type while keeping default storage.
        var alterColumns = FindColumnsToAlter(columnDifferences, script.Direction);

        if (alterColumns.Count() == 0)
        {
            return;
        }

        var tableWithChanges = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;

        var scriptStatement = new ScriptStatement(
            StatementType.AlterColumnStorage,
            AlterColumnStorageSqlWriter.Write(
                tableWithChanges.SchemaName,
                tableWithChanges.Name,
                alterColumns.ToList()));

        script.AddScriptStatement(
            scriptStatement,
            tableWithChanges,
            tableComparison,
            null);
    }

    /// <summary>
    /// Keeps column sub-comparisons that have a Different entry on the Storage property. The data
    /// type is not checked here.
    /// </summary>
    private List<Comparison> FindColumnDifferences(Comparison<ITable> tableComparison)
    {
        return tableComparison.SubComparisons.Where(s =>
            s.ComparisonObjectType == ComparisonObjectType.Column
            && s.Differences.Any(d => d.Status == DiffStatus.Different && d.DifferenceProperty == DifferenceProperty.Storage)).ToList();
    }

    /// <summary>
    /// A column is kept when it has a Storage difference and either its source-side storage is not
    /// the default for its type or its data type is unchanged. Example: if a column's data type
    /// differs and the source column's StorageIsDefaultForType is true, the column is skipped. If
    /// the data type is the same, the column is kept whatever its storage.
    /// </summary>
    public List<ColumnStorageDifference> FindColumnsToAlter(IEnumerable<Comparison> columnDifferences, ScriptingDirection direction)
    {
        return columnDifferences.Where(c => 
            (!(direction == ScriptingDirection.DeployingToY ? c.XObject as IColumn : c.YObject as IColumn).StorageIsDefaultForType
                || !c.Differences.Any(d => d.Status == DiffStatus.Different && d.DifferenceProperty == DifferenceProperty.ColumnDatatype))
            && c.Differences.Any(d => d.Status == DiffStatus.Different && d.DifferenceProperty == DifferenceProperty.Storage))
            .Select(c => 
            {
                // The filter above guarantees a Storage entry exists, so First cannot throw here.
                // It takes the first Storage entry without checking its Status.
                var diff = c.Differences.First(d => d.DifferenceProperty == DifferenceProperty.Storage);

                // The source side's raw value is converted to an int and cast to StorageType. For
                // example, deploying to Y with an XValue of 3 gives Storage equal to
                // (StorageType)3.
                var result = new ColumnStorageDifference
                {
                    Name = c.Name,
                    Storage = (StorageType)(direction == ScriptingDirection.DeployingToY ? Convert.ToInt32(diff.XValue) : Convert.ToInt32(diff.YValue))
                };

                return result;
            }).ToList();
    }
}
