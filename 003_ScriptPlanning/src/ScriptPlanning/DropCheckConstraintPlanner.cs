/*
 * Drops the check constraints that exist only on the side being deployed to. All of them go into a
 * single DropCheckConstraint statement that lists constraint names only.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;

public class DropCheckConstraintPlanner : IAlterPlanner<ITable>
{
    public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison.Comparison<ITable> tableComparison)
    {

        // When deploying to Y, a check found only in Y is surplus and must be dropped, so its
        // object is read from the Y side. The reverse applies when deploying to X.
        var checksToDelete = FindDeletedCheckConstraints(tableComparison, script.Direction).Select(d => (script.Direction == ScriptingDirection.DeployingToY ? d.YObject : d.XObject) as ICheckConstraint).ToList();
        // The "as" cast gives null for any object that is not an ICheckConstraint, and those
        // entries are removed before counting or reading Name.
        checksToDelete = checksToDelete.Where(c => c != null).ToList();

        if (checksToDelete.Count() == 0)
        {
            return;
        }

        var table = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
        var scriptStatement = new ScriptStatement(StatementType.DropCheckConstraint,
            DropConstraintSqlWriter.Write(table.SchemaName, table.Name, checksToDelete.Select(c=>c.Name).ToList()));

        script.AddScriptStatement(scriptStatement, table, tableComparison);
    }

    /// <summary>
    /// The wanted status depends on direction: OnlyInY when deploying to Y and OnlyInX otherwise.
    /// Checks present on both sides, even if they differ, are ignored here.
    /// </summary>
    private List<Comparison.Comparison> FindDeletedCheckConstraints(Comparison.Comparison<ITable> tableComparison, ScriptingDirection direction)
    {
        return tableComparison.SubComparisons
            .Where(s => s.ComparisonObjectType == ComparisonObjectType.CheckConstraint
                        && s.Status() ==
                        (direction == ScriptingDirection.DeployingToY
                            ? Comparison.DiffStatus.OnlyInY
                            : Comparison.DiffStatus.OnlyInX)).ToList();
    }
}
