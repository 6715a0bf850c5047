/*
 * Plans an AlterColumnDatatype statement for columns whose maximum length changed while their data
 * type stayed the same. FindColumnDifferences selects those columns. FindColumnsToAlter maps each
 * one to its source-side data type, data-type schema and new maximum length. All of the results go
 * into one statement against the target table.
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

public class AlterColumnDataTypeMaxLengthPlanner : IAlterPlanner<ITable>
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

        // FindColumnsToAlter maps every difference one-to-one and filters nothing out. The list is
        // therefore non-empty after the check above, so no second empty check is needed.
        var alterColumns = FindColumnsToAlter(columnDifferences, script.Direction);


        var tableWithChanges = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;

        var scriptStatement = new ScriptStatement(
            StatementType.AlterColumnDatatype,
            AlterColumnMaxLengthSqlWriter.Write(
                tableWithChanges.SchemaName,
                tableWithChanges.Name,
                alterColumns));

        script.AddScriptStatement(
            scriptStatement,
            tableWithChanges,
            tableComparison,
            null);
    }

    /// <summary>
    /// Keeps column sub-comparisons with a Different MaxLength entry and no Different
    /// ColumnDatatype entry. Columns whose type itself changed are left out of this statement.
    /// </summary>
    private List<Comparison> FindColumnDifferences(Comparison<ITable> tableComparison)
    {
        return tableComparison.SubComparisons.Where(s =>
            s.ComparisonObjectType == ComparisonObjectType.Column
            && s.Differences.Any(d => d.Status == DiffStatus.Different && d.DifferenceProperty == DifferenceProperty.MaxLength)
            && !s.Differences.Any(d => d.Status == DiffStatus.Different && d.DifferenceProperty == DifferenceProperty.ColumnDatatype)).ToList();
    }

    /// <summary>
    /// Builds one ColumnDataTypeMaxLengthDifference per input comparison, with every field taken
    /// from the source side. Example: deploying to Y with an XValue of 100 and a YValue of 50 gives
    /// NewMaxLength 100 and X's DataType and DataTypeSchema.
    /// </summary>
    public List<ColumnDataTypeMaxLengthDifference> FindColumnsToAlter(IEnumerable<Comparison> columnDifferences, ScriptingDirection direction)
    {
        return columnDifferences.Select(c =>
            {
                // First takes the first MaxLength entry without checking its Status. The earlier
                // filter guarantees at least one MaxLength entry exists, so the call cannot throw
                // for input from FindColumnDifferences.
                var diff = c.Differences.First(d => d.DifferenceProperty == DifferenceProperty.MaxLength);

                var result = new ColumnDataTypeMaxLengthDifference
                {
                    Name = c.Name,
                    DataType = direction == ScriptingDirection.DeployingToY ? (c.XObject as IColumn).DataType : (c.YObject as IColumn).DataType,
                    DataTypeSchema = direction == ScriptingDirection.DeployingToY ? (c.XObject as IColumn).DataTypeSchema : (c.YObject as IColumn).DataTypeSchema,
                    NewMaxLength = Convert.ToInt64(direction == ScriptingDirection.DeployingToY ? diff.XValue : diff.YValue)
                };

                return result;
            }).ToList();
    }
}
