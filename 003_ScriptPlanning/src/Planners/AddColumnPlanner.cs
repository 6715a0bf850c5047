/*
 * Builds a single add-column statement for a table that exists on both sides but has columns
 * present only on the source side. GetNewColumns picks the source table and the matching one-sided
 * status from the scripting direction. GetTableToBeAltered picks the opposite, target-side table.
 * Plan joins the two and registers the statement against that table and its comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;


namespace ScriptPlanning;

using Comparison;

public class AddColumnPlanner : IAlterPlanner<ITable>
{
    public void Plan(
        ScriptPlan script, 
        ScriptingOptions scriptingOptiona, 
        Comparison<ITable> tableComparison
        )
    {
        // Nothing is emitted when no column qualifies, so unchanged tables add no statement.
        var newColumns = GetNewColumns(script, tableComparison);
        
        if (newColumns.Count() == 0) return;

        var tableToBeAltered = GetTableToBeAltered(script, tableComparison) as ITable;

        var stmt = new ScriptStatement(
            StatementType.AddColumn,
            AddColumnSqlWriter.Write(
                tableToBeAltered.SchemaName,
                tableToBeAltered.Name,
                newColumns
            )
        );
        script.AddScriptStatement(stmt, tableToBeAltered, tableComparison);

    }

    private INameable? GetTableToBeAltered(
        ScriptPlan script,
        Comparison<ITable> tableComparison
        )
    {
        // When deploying to X, X is the target, so the ALTER is written against X's schema and
        // name, and the new columns come from Y.
        var tableToBeAltered = script.Direction == ScriptingDirection.DeployingToX
            ? tableComparison.XObject
            : tableComparison.YObject;
        return tableToBeAltered;
    }

    private List<IColumn> GetNewColumns(
        ScriptPlan script,
        Comparison<ITable> tableComparison
        )
    {
        ITable? newColumnProvider;
        var newColumnStatus = DiffStatus.OnlyInX;

        // The direction sets both the source table and the status to look for. Deploying to X
        // reads Y's columns and wants OnlyInY; otherwise X's columns and OnlyInX.
        if (script.Direction == ScriptingDirection.DeployingToX)
        {
            newColumnProvider = tableComparison.YObject as ITable;
            newColumnStatus = DiffStatus.OnlyInY;
        }
        else
        {
            newColumnProvider = tableComparison.XObject as ITable;
            newColumnStatus = DiffStatus.OnlyInX;
        }

        // A column qualifies only if it is scriptable and a column sub-comparison with the same
        // name has the wanted status. The result keeps the source table's column order.
        var newColumns = newColumnProvider.Columns.Where(
            c => c.IsScriptable && tableComparison.SubComparisons.Any(s => s.ComparisonObjectType == ComparisonObjectType.Column && s.Status() == newColumnStatus && s.Name == c.Name)
        );
        return newColumns.ToList();
    }
}
