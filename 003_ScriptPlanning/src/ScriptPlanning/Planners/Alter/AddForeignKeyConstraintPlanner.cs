/*
 * Finds foreign-key constraints that exist only on the source side of a table comparison and adds
 * them to the target table. All of them go into a single AddForeignKeyConstraint statement. Plan
 * calls FindNewForeignKeys, stops when it finds none, and otherwise registers the statement
 * against the target table and this comparison.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;
using Utils;

namespace ScriptPlanning;

using Comparison;

public class AddForeignKeyConstraintPlanner : IAlterPlanner<ITable>
{
    public void Plan(
        ScriptPlan script,
        ScriptingOptions scriptingOptions,
        Comparison<ITable> tableComparison)
    {
        var foreignKeyDifferences = FindNewForeignKeys(tableComparison, script.Direction);

        if (foreignKeyDifferences.Count() == 0)
        {
            return;
        }

        var tableWithChanges = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;

        // Each matched sub-comparison exists on one side only, so exactly one of XObject and
        // YObject is set. The null-coalescing operator takes whichever side is present.
        var scriptStatement = new ScriptStatement(
            StatementType.AddForeignKeyConstraint,
            AddForeignKeySqlWriter.Write(
                tableWithChanges.SchemaName,
                tableWithChanges.Name,
                foreignKeyDifferences.Select(c => (c.XObject as IForeignKeyConstraint) ?? c.YObject as IForeignKeyConstraint).ToList()));

        script.AddScriptStatement(
            scriptStatement,
            tableWithChanges,
            tableComparison,
            null);
    }

    /// <summary>
    /// Filters the table's sub-comparisons down to foreign keys whose status means "new to the
    /// target". For example, when deploying to Y, a key with status OnlyInX is missing from Y and
    /// is selected. Keys marked OnlyInY are ignored here.
    /// </summary>
    private List<Comparison> FindNewForeignKeys(Comparison<ITable> tableComparison, ScriptingDirection direction)
    {
        var newForeignKeyStatus = direction == ScriptingDirection.DeployingToY ? DiffStatus.OnlyInX : DiffStatus.OnlyInY;

        return tableComparison.SubComparisons.Where(s =>
            s.ComparisonObjectType == ComparisonObjectType.ForeignKeyConstraint
            && s.Status() == newForeignKeyStatus).ToList();
    }
}
