/*
 * Builds one statement that drops every scriptable column that exists only on the side being
 * deployed to, from a single table, and adds it to the script plan linked to the table comparison.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;

using Comparison;

public class DropColumnPlanner : IAlterPlanner<ITable>
{
    public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<ITable> tableComparison)
    {
        // Deploying to X drops what only X has, and any other direction drops what only Y has.
        DiffStatus droppedColumnStatus = script.Direction == ScriptingDirection.DeployingToX ? DiffStatus.OnlyInX : DiffStatus.OnlyInY;
        ITable table = (droppedColumnStatus == DiffStatus.OnlyInY
            ? tableComparison.YObject
            : tableComparison.XObject) as ITable;

        // A column is picked when a column sub-comparison with the same name carries the drop
        // status.
        var columnsToBeDropped = table.Columns.Where(c => c.IsScriptable && tableComparison.SubComparisons.Any(s => s.ComparisonObjectType == ComparisonObjectType.Column && s.Status() == droppedColumnStatus && s.Name == c.Name)).ToList();

        if (columnsToBeDropped.Count == 0)
            return;

        var dropColumnStatement = new ScriptStatement(
            statementType: StatementType.DropColumn,
            preRenderedText: DropColumnSqlWriter.Write(
                schemaName: table.SchemaName,
                tableName: table.Name,
                columns: columnsToBeDropped
            ));

        script.AddScriptStatement(
            statement: dropColumnStatement,
            affectedObject: table,
            relatedComparison: tableComparison);
    }
}
