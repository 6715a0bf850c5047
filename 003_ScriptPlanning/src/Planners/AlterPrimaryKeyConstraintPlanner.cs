/*
 * Writes an alter-primary-key statement when a table's primary key constraint differs between the
 * sides in its column names. The current constraint comes from the target side and the new one
 * from the source side. FindAlterablePrimaryKeyConstraints is public and static because the rename
 * planner uses it to leave these constraints alone.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

using System.Linq;

namespace ScriptPlanning;

using Comparison;

public class AlterPrimaryKeyConstraintPlanner : IAlterPlanner<ITable>
{
    public void Plan(
        ScriptPlan script, 
        ScriptingOptions scriptingOptions, 
        Comparison<ITable> tableComparison
        )
    {
        var alterablePrimaryKeyConstraints = FindAlterablePrimaryKeyConstraints(tableComparison, script.Direction);

        // When there is no match, no statement is written.
        if (alterablePrimaryKeyConstraints.Count() == 0) return;

        // Only the first matching constraint is used. Any further matches get no statement.
        var alterablePk = alterablePrimaryKeyConstraints[0];

        var tableToAlter = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;
        // The current constraint is the one on the table being altered, for example Y when
        // deploying to Y. The new constraint is the one on the other side.
        var currentConstraint = script.Direction == ScriptingDirection.DeployingToY ? alterablePk.YObject as IPrimaryKeyConstraint : alterablePk.XObject as IPrimaryKeyConstraint;
        var newConstraint = script.Direction == ScriptingDirection.DeployingToY ? alterablePk.XObject as IPrimaryKeyConstraint : alterablePk.YObject as IPrimaryKeyConstraint;

        var stmt = new ScriptStatement(
            StatementType.AlterPrimaryKeyConstraint,
            AlterPrimaryKeyConstraintSqlWriter.Write(tableToAlter.SchemaName, tableToAlter.Name, currentConstraint, newConstraint)
        );
        script.AddScriptStatement(stmt, tableToAlter, tableComparison);
    }

    public static List<Comparison> FindAlterablePrimaryKeyConstraints(
        Comparison<ITable> tableComparison,
        ScriptingDirection direction)
    {
        // A constraint qualifies only if it is Different overall and at least one of its
        // ColumnName sub-comparisons is not Identical. A constraint that differs only in its name
        // is therefore not matched here.
        return tableComparison.SubComparisons.Where(
            s => s.ComparisonObjectType == ComparisonObjectType.PrimaryKeyConstraint &&            
                s.Status() == DiffStatus.Different &&
                s.SubComparisons.Any(d => d.ComparisonObjectType == ComparisonObjectType.ColumnName && d.Status() != DiffStatus.Identical)
        ).ToList();
    }
}
