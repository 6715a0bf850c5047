/*
 * Emits an AlterTableRowLevelSecurityEnabled statement when the two tables differ in whether
 * row-level security is enabled. The target table takes the source side's flag. When the flags are
 * equal, nothing is added.
 */
using DatabaseObjects;
using Scripting;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;

using Comparison;

public class AlterRowLevelSecurityPlanner : IAlterPlanner<ITable>
{
    public void Plan(
        ScriptPlan script,
        ScriptingOptions scriptingOptions,
        Comparison<ITable> tableComparison)
    {
        if (tableComparison.X.RowLevelSecurityEnabled == tableComparison.Y.RowLevelSecurityEnabled)
        {
            return;
        }

        var tableWithChanges = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
        // The flag comes from the source side, so when deploying to Y, X's setting is applied to
        // Y, and the reverse when deploying to X.
        var rlsEnabled = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.X.RowLevelSecurityEnabled : tableComparison.Y.RowLevelSecurityEnabled;

        var scriptStatement = new ScriptStatement(
            StatementType.AlterTableRowLevelSecurityEnabled,
            AlterTableRlsEnabledSqlWriter.Write(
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
