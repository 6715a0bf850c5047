/*
 * Plans foreign keys that have to be dropped and recreated as one AlterForeignKeyConstraint
 * statement on the target table. It pairs each constraint's current definition with its
 * replacement definition.
 */
using Comparison.Comparers.Cluster;
using Comparison.Difference;
using DatabaseObjects;
using Scripting;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;

public class AlterForeignKeyConstraintPlanner : IAlterPlanner<ITable>
{
    public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison.Comparison<ITable> tableComparison)
    {
        var constraintDifferences = ScriptPlannerFunctions.FindDropCreateForeignKeys(tableComparison);


        if (constraintDifferences.Count() == 0)
        {
            return;
        }

        // The two lists are built from the same sequence in the same order, so index i in both
        // refers to the same constraint. The drop list comes from the target side and the add list
        // from the source side.
        var fkcsToDrop = constraintDifferences.Select(d=>(script.Direction == ScriptingDirection.DeployingToY ? d.YObject : d.XObject) as IForeignKeyConstraint).ToList();
        var fkcsToAdd = constraintDifferences.Select(d=>(script.Direction == ScriptingDirection.DeployingToY ? d.XObject : d.YObject) as IForeignKeyConstraint).ToList();

        // For DeployingToY the Y table is the one altered; otherwise it is X.
        var table = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;

        var scriptStatement = new ScriptStatement(StatementType.AlterForeignKeyConstraint,
            AlterFkDeleteActionSqlWriter.Write(table.SchemaName, table.Name, fkcsToDrop, fkcsToAdd));

        script.AddScriptStatement(scriptStatement, table, tableComparison);
    }
}
