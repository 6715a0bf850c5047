/*
 * Finds unique constraints that exist only on the source side of a table comparison and adds them
 * to the target table in one AddUniqueConstraint statement. Unlike the foreign-key and primary-key
 * variants, this one also passes the scripting options to the SQL writer. When no new unique
 * constraints are found, nothing is added to the plan.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;
using Utils;

namespace ScriptPlanning;

using Comparison;

public class AddUniqueConstraintPlanner : IAlterPlanner<ITable>
{
    public void Plan(
        ScriptPlan script,
        ScriptingOptions scriptingOptions,
        Comparison<ITable> tableComparison)
    {
        var uniqueConstraintDifferences = FindNewUniqueConstraints(tableComparison, script.Direction);

        if (uniqueConstraintDifferences.Count() == 0)
        {
            return;
        }

        var tableWithChanges = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;

        // Only one side of each one-sided sub-comparison holds the constraint, and the coalesce
        // picks that side. The scriptingOptions are forwarded so the writer can vary its output.
        var scriptStatement = new ScriptStatement(
            StatementType.AddUniqueConstraint,
            AddUniqueConstraintSqlWriter.Write(
                tableWithChanges.SchemaName,
                tableWithChanges.Name,
                uniqueConstraintDifferences.Select(c => (c.XObject as IUniqueConstraint) ?? c.YObject as IUniqueConstraint).ToList(),
                scriptingOptions));

        script.AddScriptStatement(
            scriptStatement,
            tableWithChanges,
            tableComparison,
            null);
    }

    /// <summary>
    /// Selects unique-constraint sub-comparisons present only on the source side. For example,
    /// deploying to Y means the status is OnlyInX, so constraints Y lacks are returned.
    /// </summary>
    private List<Comparison> FindNewUniqueConstraints(Comparison<ITable> tableComparison, ScriptingDirection direction)
    {
        var newUniqueConstraintStatus = direction == ScriptingDirection.DeployingToY ? DiffStatus.OnlyInX : DiffStatus.OnlyInY;

        return tableComparison.SubComparisons.Where(s =>
            s.ComparisonObjectType == ComparisonObjectType.UniqueConstraint
            && s.Status() == newUniqueConstraintStatus).ToList();
    }
}
