/*
 * Emits an AlterTableRowLevelSecurityForced statement when the two tables differ in whether
 * row-level security is forced. The target table takes the source side's flag. When the flags are
 * equal, nothing is added.
 */
using DatabaseObjects;
using Scripting;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;

using Comparison;

public class AlterRowLevelSecurityForcedPlanner : IAlterPlanner<ITable>
{
    public void Plan(
        ScriptPlan script,
        ScriptingOptions scriptingOptions,
        Comparison<ITable> tableComparison)
    {
        if (tableComparison.X.RowLevelSecurityForced == tableComparison.Y.RowLevelSecurityForced)
        {
            return;
        }

        var tableWithChanges = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
        // The flag comes from the source side. When deploying to Y, X's RowLevelSecurityForced is
        // written against table Y, so the value Y receives is always the one it lacks.
        var rlsEnabled = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.X.RowLevelSecurityForced : tableComparison.Y.RowLevelSecurityForced;

        var scriptStatement = new ScriptStatement(
            StatementType.AlterTableRowLevelSecurityForced,
            AlterTableRlsForcedSqlWriter.Write(
                tableWithChanges.SchemaName,
                tableWithChanges.Name,
                rlsEnabled));

        script.AddScriptStatement(
            scriptStatement,
            tableWithChanges,
            tableComparison,
            null);
    }
}
