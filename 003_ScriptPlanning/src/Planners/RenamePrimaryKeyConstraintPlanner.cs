/*
 * Writes a rename statement for a table's primary key constraint when the constraint's name
 * differs between the sides. Constraints that also qualify as alterable are left to the
 * alter-primary-key planner, so this planner does not write a second statement for them.
 */
using Comparison.Comparers.Cluster;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

using System.Linq;
using DatabaseObjects;

namespace ScriptPlanning;

using Comparison;

public class RenamePrimaryKeyConstraintPlanner : IAlterPlanner<ITable>
{
    public void Plan(
        ScriptPlan script, 
        ScriptingOptions scriptingOptions, 
        Comparison<ITable> tableComparison
        )
    {
        var renamablePrimaryKeyConstraints = FindRenamablePrimaryKeyConstraints(tableComparison, script.Direction);

        // When no constraint qualifies, nothing is written.
        if (renamablePrimaryKeyConstraints.Count() == 0) return;

        // Only the first qualifying constraint is renamed.
        var renamablePrimaryKeyConstaint = renamablePrimaryKeyConstraints[0];

        var tableToAlter = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
        // The rename goes from the target side's constraint name to the source side's. For
        // example, deploying to Y with Y named pk_a and X named pk_b renames pk_a to pk_b on Y.
        var currentConstraint = script.Direction == ScriptingDirection.DeployingToY ? renamablePrimaryKeyConstaint.YObject as IPrimaryKeyConstraint : renamablePrimaryKeyConstaint.XObject as IPrimaryKeyConstraint;
        var newConstraint = script.Direction == ScriptingDirection.DeployingToY ? renamablePrimaryKeyConstaint.XObject as IPrimaryKeyConstraint : renamablePrimaryKeyConstaint.YObject as IPrimaryKeyConstraint;

        var stmt = new ScriptStatement(
            StatementType.RenamePrimaryKeyConstraint,
            RenamePrimaryKeySqlWriter.Write(tableToAlter.SchemaName, tableToAlter.Name, currentConstraint.ConstraintName, newConstraint.ConstraintName)
        );
        script.AddScriptStatement(stmt, tableToAlter, tableComparison);
    }

    private List<Comparison> FindRenamablePrimaryKeyConstraints(
        Comparison<ITable> tableComparison,
        ScriptingDirection direction)
    {
        // A constraint qualifies when it is Different overall and has a ConstraintName difference
        // marked Different.
        var renamable = tableComparison.SubComparisons.Where(
            s => s.ComparisonObjectType == ComparisonObjectType.PrimaryKeyConstraint &&            
                s.Status() == DiffStatus.Different &&
                s.Differences.Any(d => d.DifferenceProperty == DifferenceProperty.ConstraintName && d.Status == DiffStatus.Different)
        ).ToList();
        // Here the same sub-comparisons are checked for column-name changes. A constraint that is
        // both renamed and has changed columns is removed from the rename list. Contains can match
        // them because both lists are filtered from the same SubComparisons collection.
        var alterablePks = AlterPrimaryKeyConstraintPlanner.FindAlterablePrimaryKeyConstraints(tableComparison, direction);

        return renamable.Where(r => !alterablePks.Contains(r)).ToList();
    }
}
