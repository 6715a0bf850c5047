/*
 * Builds one AlterColumnIdentity statement for the table being deployed to, covering every column
 * that ScriptPlannerFunctions reports as having an identity difference. The script direction picks
 * both the table to alter and the side the column definitions come from. No statement is added
 * when there are no such differences.
 */
using DatabaseObjects;
using Scripting;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;

using Comparison;

public class AlterColumnGeneratedIdentityPlanner : IAlterPlanner<ITable>
{
    public void Plan(
        ScriptPlan script,
        ScriptingOptions scriptingOptions,
        Comparison<ITable> tableComparison)
    {
        var columnDifferences = ScriptPlannerFunctions.FindColumnIdentityColDifferences(tableComparison);

        if (columnDifferences.Count() == 0)
        {
            return;
        }

        // Deploying to Y alters Y using X's column definitions, and deploying to X does the
        // reverse, so the target always receives the other side's identity settings.
        var tableWithChanges = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;

        var scriptStatement = new ScriptStatement(
            StatementType.AlterColumnIdentity,
            AlterColumnIdentitySqlWriter.Write(
                tableWithChanges.SchemaName,
                tableWithChanges.Name,
                columnDifferences.Select(s => script.Direction == ScriptingDirection.DeployingToY ? s.XObject as IColumn : s.YObject as IColumn).ToList()));

        script.AddScriptStatement(
            scriptStatement,
            tableWithChanges,
            tableComparison,
            null);
    }
}
