/*
 * Finds parent tables that the deployment target inherits from but the source does not, and
 * scripts a single AlterTableNoInherit statement removing them. FindDroppedParents selects those
 * parents. Plan turns each one into a schema-qualified name, hands the list to
 * AlterTableInheritSqlWriter, and registers the statement against the target table.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;
using Utils;

namespace ScriptPlanning;

using Comparison;

public class DropParentsPlanner : IAlterPlanner<ITable>
{
    public void Plan(
        ScriptPlan script,
        ScriptingOptions scriptingOptions,
        Comparison<ITable> tableComparison)
    {
        var parentDifferences = FindDroppedParents(tableComparison, script.Direction);

        if (parentDifferences.Count() == 0)
        {
            return;
        }

        var tableWithChanges = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;

        // Parent names are built from the sub-comparison's own SchemaName and Name rather than
        // from its X or Y object, so the same code works whichever side holds the parent. The
        // writer receives true together with the NoInherit statement type.
        var scriptStatement = new ScriptStatement(
            StatementType.AlterTableNoInherit,
            AlterTableInheritSqlWriter.Write(
                tableWithChanges.SchemaName,
                tableWithChanges.Name,
                parentDifferences.Select(p => new DatabaseObjectName { SchemaName = p.SchemaName, Name = p.Name }).ToList(),
                true));

        script.AddScriptStatement(
            scriptStatement,
            tableWithChanges,
            tableComparison,
            null);
    }

    private List<Comparison> FindDroppedParents(Comparison<ITable> tableComparison, ScriptingDirection direction)
    {
        // The status is the reverse of the add planners' status. When deploying to Y, a parent
        // marked OnlyInY exists only in the target and must be dropped. When deploying to X,
        // OnlyInX parents are dropped.
        var droppedParentStatus = direction == ScriptingDirection.DeployingToY ? DiffStatus.OnlyInY : DiffStatus.OnlyInX;

        return tableComparison.SubComparisons.Where(s =>
            s.ComparisonObjectType == ComparisonObjectType.ParentTable
            && s.Status() == droppedParentStatus).ToList();
    }
}
