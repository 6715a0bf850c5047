/*
 * Emits one ALTER TABLE inherit statement that attaches the parent tables found only on the source
 * side to the target-side table. All new parents go into that single statement. The direction
 * picks both the table to alter and the one-sided status that marks a parent as new.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

using System.Linq;


namespace ScriptPlanning;

using Comparison;

public class AddParentsPlanner : IAlterPlanner<ITable>
{
    public void Plan(
        ScriptPlan script, 
        ScriptingOptions scriptingOptions, 
        Comparison<ITable> tableComparison
        )
    {
        var newParents = FindNewParents(tableComparison, script.Direction);

        if (newParents.Count() == 0) return;

        // Deploying to Y alters Y, and parents only in X are new. Any other direction alters X,
        // and parents only in Y are new.
        var tableToAlter = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;

        var stmt = new ScriptStatement(
            StatementType.AlterTableInherit,
            AlterTableInheritSqlWriter.Write(
                tableToAlter.SchemaName,
                tableToAlter.Name,
                newParents.Select(p => new DatabaseObjectName{
                    SchemaName = p.SchemaName,
                    Name = p.Name,
                }).ToList(),
                false
            )
        );

        script.AddScriptStatement(stmt, tableToAlter, tableComparison);
    }

    private List<Comparison> FindNewParents(
        Comparison<ITable> tableComparison,
        ScriptingDirection direction
        )
    {
        // This must be the mirror of the table choice in Plan. For example, deploying to Y looks
        // for OnlyInX parents to add to Y.
        var newParentStatus = direction == ScriptingDirection.DeployingToY ? DiffStatus.OnlyInX : DiffStatus.OnlyInY;

        return tableComparison.SubComparisons.Where(
                s => s.ComparisonObjectType == ComparisonObjectType.ParentTable && s.Status() == newParentStatus
            ).ToList();
    }

}
