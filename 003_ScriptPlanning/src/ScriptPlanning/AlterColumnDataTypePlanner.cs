/*
 * Builds one ALTER statement that changes the data types of all columns whose type differs between
 * the two sides of a table comparison, and adds nothing when no column differs. The statement
 * names the table being deployed to and carries the full column definitions from the other side.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;

public class AlterColumnDataTypePlanner : IAlterPlanner<ITable>
{
    public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison.Comparison<ITable> tableComparison)
    {
        var columnDifferences = ScriptPlannerFunctions.FindColumnDataTypeDifferences(tableComparison);
        if (columnDifferences.Count() == 0)
        {
            return;
        }

        // With DeployingToY the Y table is altered and each column definition comes from X; in the
        // other direction the roles swap.
        var table = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;

        var columnsToAlter = columnDifferences.Select(c => new ColumnDataTypeDifference()
        {
            Name = c.Name,
            ColumnToAlter = script.Direction == ScriptingDirection.DeployingToY
                ? c.XObject as IColumn
                : c.YObject as IColumn
        });

        var scriptStatement = new ScriptStatement(StatementType.AlterColumnDatatype,
            AlterColumnDataTypeSqlWriter.Write(table.SchemaName, table.Name, columnsToAlter.ToList()));

        script.AddScriptStatement(scriptStatement, table, tableComparison);
    }
}
