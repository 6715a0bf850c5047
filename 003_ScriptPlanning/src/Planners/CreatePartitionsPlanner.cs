/*
 * Writes one create-partition statement for each partition that exists only on the source side of
 * a table comparison. Each statement is registered against the target-side table.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

using System.Linq;

namespace ScriptPlanning;

using Comparison;


public class CreatePartitionsPlanner : IAlterPlanner<ITable>
{
    public void Plan(
        ScriptPlan script, 
        ScriptingOptions scriptingOptions, 
        Comparison<ITable> tableComparison
        )
    {
        var newPartitions = FindNewPartitions(tableComparison, script.Direction);

        if (newPartitions.Count() == 0) return;

        // Deploying to Y alters Y. Any other direction alters X.
        ITable tableToAlter = script.Direction == ScriptingDirection.DeployingToY ? tableComparison.Y : tableComparison.X;

        // Each partition gets its own statement. The partition object is read from the source
        // side: X when deploying to Y, Y otherwise.
        newPartitions.ForEach(np => {
            var stmt = new ScriptStatement(
                StatementType.CreatePartition,
                CreatePartitionSqlWriter.Write((script.Direction == ScriptingDirection.DeployingToY ? np.XObject : np.YObject) as IPartition)
            );
            script.AddScriptStatement(stmt, tableToAlter, tableComparison);
        });
    }

    private List<Comparison> FindNewPartitions(
        Comparison<ITable> tableComparison,
        ScriptingDirection direction
        )
    {
        // Deploying to Y treats OnlyInX partitions as new. Otherwise OnlyInY partitions are new.
        var newPartitionStatus = direction == ScriptingDirection.DeployingToY ? DiffStatus.OnlyInX : DiffStatus.OnlyInY;

        return tableComparison.SubComparisons.Where(s => (
            s.ComparisonObjectType == ComparisonObjectType.TablePartition &&
            s.Status() == newPartitionStatus
        )).ToList();
    }
}
