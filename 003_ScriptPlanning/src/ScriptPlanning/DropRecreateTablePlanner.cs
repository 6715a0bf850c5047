/*
 * Replaces a whole table when its partitioning options differ, because this planner handles such
 * changes only by dropping the target table and recreating it from the source definition.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;

public class DropRecreateTablePlanner : IAlterPlanner<ITable>
{
    public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison.Comparison<ITable> tableComparison)
    {
        // Any status other than Identical counts, including options present on one side only.
        var partitionOptionDiff = tableComparison.SubComparisons.Any(c => c.ComparisonObjectType == ComparisonObjectType.PartitionedTableOptions && c.Status() != Comparison.DiffStatus.Identical);

        if (partitionOptionDiff)
        {
            var table = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
            // The table to create is the source side, the reverse of the table dropped just above.
            var tableToCreate = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.X : tableComparison.Y;

            var statement = new DropRecreateTableStatement(scriptingOptions);


            var scriptStatement = new ScriptStatement(statement.Build(new DropAndRecreateTable()
            {
                TableToCreate = tableToCreate,
                TableToDrop = table
            }), StatementType.DropCreateTable);

            // Unlike the column planners, this one registers the statement against the table being
            // created rather than the one being dropped.
            script.AddScriptStatement(scriptStatement, tableToCreate, tableComparison);
        }
    }
}
