/*
 * Finds primary-key constraints that exist only on the source side of a table comparison and adds
 * them to the target table. All of them go into one AddPrimaryKeyConstraint statement. Plan calls
 * FindNewPrimaryKeyConstraints, stops when it finds none, and otherwise registers the statement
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

public class AddPrimaryKeyConstraintPlanner : IAlterPlanner<ITable>
{
    public void Plan(
        ScriptPlan script,
        ScriptingOptions scriptingOptions,
        Comparison<ITable> tableComparison)
    {
        var primaryKeyConstraintDifferences = FindNewPrimaryKeyConstraints(tableComparison, script.Direction);

        if (primaryKeyConstraintDifferences.Count() == 0)
        {
            return;
        }

        var tableWithChanges = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;

        // Because each selected sub-comparison is one-sided, only one of XObject and YObject holds
        // the constraint. The null-coalescing operator picks the one that exists, so the same code
        // works in both directions.
        var scriptStatement = new ScriptStatement(
            StatementType.AddPrimaryKeyConstraint,
            AddPrimaryKeySqlWriter.Write(
                tableWithChanges.SchemaName,
                tableWithChanges.Name,
                primaryKeyConstraintDifferences.Select(c => (c.XObject as IPrimaryKeyConstraint) ?? c.YObject as IPrimaryKeyConstraint).ToList()));

        script.AddScriptStatement(
            scriptStatement,
            tableWithChanges,
            tableComparison,
            null);
    }

    /// <summary>
    /// Returns primary-key sub-comparisons that are missing from the deployment target. For
    /// example, when deploying to X, the wanted status is OnlyInY: the constraint exists only in Y,
    /// so X must gain it.
    /// </summary>
    private List<Comparison> FindNewPrimaryKeyConstraints(Comparison<ITable> tableComparison, ScriptingDirection direction)
    {
        var newPkConstraintStatus = direction == ScriptingDirection.DeployingToY ? DiffStatus.OnlyInX : DiffStatus.OnlyInY;

        return tableComparison.SubComparisons.Where(s =>
            s.ComparisonObjectType == ComparisonObjectType.PrimaryKeyConstraint
            && s.Status() == newPkConstraintStatus).ToList();
    }
}
