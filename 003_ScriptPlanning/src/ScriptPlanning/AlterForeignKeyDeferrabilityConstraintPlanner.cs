using Comparison.Comparers.Cluster;
using Comparison.Difference;
using DatabaseObjects;
using Scripting;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;
using Utils;

namespace ScriptPlanning;

/// <summary>
/// Plans foreign keys whose deferrability can be changed in place. Unlike the other table planners,
/// it adds one statement per constraint, each carrying flags that say which of the two deferral
/// settings changed.
/// </summary>
public class AlterForeignKeyDeferrabilityConstraintPlanner : IAlterPlanner<ITable>
{
    public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison.Comparison<ITable> tableComparison)
    {
        var constraintDifferences = ScriptPlannerFunctions.FindAlterableForeignKeys(tableComparison);

        if (constraintDifferences.Count() == 0)
        {
            return;
        }

        // The target table is chosen once and shared by every statement in the loop.
        var table = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;

        foreach (var con in constraintDifferences)
        {
            // The source-side constraint holds the wanted deferral settings: X when deploying to
            // Y, Y otherwise.
            var foreignKey = (script.Direction == ScriptingDirection.DeployingToY ? con.XObject : con.YObject) as IForeignKeyConstraint;
            // The flags let the writer emit only the clauses that changed. For example, a
            // constraint whose only difference is InitiallyDeferred gets false and true.
            var deferrableDifferent = con.Differences.Any(diff => diff.DifferenceProperty == Comparison.DifferenceProperty.Deferrable);
            var initiallyDeferredDifferent = con.Differences.Any(diff => diff.DifferenceProperty == Comparison.DifferenceProperty.InitiallyDeferred);

            var scriptStatement = new ScriptStatement(StatementType.AlterForeignKeyDeferrabilityConstraint,
                AlterFkDeferrabilitySqlWriter.Write(table.SchemaName, table.Name, foreignKey, deferrableDifferent, initiallyDeferredDifferent));

            script.AddScriptStatement(scriptStatement, table, tableComparison);
        }
    }
}
