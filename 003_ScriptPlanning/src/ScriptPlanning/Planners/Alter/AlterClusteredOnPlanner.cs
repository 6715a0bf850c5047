/*
 * Emits an AlterTableClusteredOnIndex statement when the two tables name different clustered-on
 * indexes. The target table is set to the source table's index value. When the values are equal,
 * nothing is added.
 */
using DatabaseObjects;
using Scripting;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;

using Comparison;

public class AlterClusteredOnPlanner : IAlterPlanner<ITable>
{
    public void Plan(
        ScriptPlan script,
        ScriptingOptions scriptingOptions,
        Comparison<ITable> tableComparison)
    {
        if (tableComparison.X.ClusteredOnIndex == tableComparison.Y.ClusteredOnIndex)
        {
            return;
        }

        var tableWithChanges = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
        // The index value comes from the source side. When deploying to Y, X's ClusteredOnIndex is
        // written against table Y, so Y ends up clustered like X.
        var clusteredOnIndex = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.X.ClusteredOnIndex : tableComparison.Y.ClusteredOnIndex;

        var scriptStatement = new ScriptStatement(
            StatementType.AlterTableClusteredOnIndex,
            AlterTableClusterSqlWriter.Write(
                tableWithChanges.SchemaName,
                tableWithChanges.Name,
                clusteredOnIndex));

        script.AddScriptStatement(
            scriptStatement,
            tableWithChanges,
            tableComparison,
            null);
    }
}
