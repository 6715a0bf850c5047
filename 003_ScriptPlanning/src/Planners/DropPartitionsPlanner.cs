/*
 * Writes one drop-partition statement for each partition that exists only on the target side of a
 * table comparison. This is the mirror of the partition-creation planner. Statements are
 * registered against the target-side table.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

using System.Linq;

namespace ScriptPlanning;

using Comparison;


public class DropPartitionsPlanner : IAlterPlanner<ITable>
{
    public void Plan(
        ScriptPlan script, 
        ScriptingOptions scriptingOptions, 
        Comparison<ITable> tableComparison
        )
    {
        var dropPartitions = FindDropPartitions(tableComparison, script.Direction);

        if (dropPartitions.Count() == 0) return;

        ITable tableToAlter = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;

        // The dropped partition object is read from the target side: Y when deploying to Y, X
        // otherwise. That is the side where the partition actually exists.
        dropPartitions.ForEach(droppedPartition => {
            var stmt = new ScriptStatement(
                StatementType.DropPartition,
                DropPartitionSqlWriter.Write((script.Direction == ScriptingDirection.DeployingToY ? droppedPartition.YObject : droppedPartition.XObject) as IPartition)
            );
            script.AddScriptStatement(stmt, tableToAlter, tableComparison);
        });
    }

    private List<Comparison> FindDropPartitions(
        Comparison<ITable> tableComparison,
        ScriptingDirection direction
        )
    {
        // The statuses here are the reverse of the create case. Deploying to Y drops OnlyInY
        // partitions, and other directions drop OnlyInX ones.
        var droppedPartitionStatus = direction == ScriptingDirection.DeployingToY ? DiffStatus.OnlyInY : DiffStatus.OnlyInX;

        return tableComparison.SubComparisons.Where(s => (
            s.ComparisonObjectType == ComparisonObjectType.TablePartition &&
            s.Status() == droppedPartitionStatus
        )).ToList();
    }
}
