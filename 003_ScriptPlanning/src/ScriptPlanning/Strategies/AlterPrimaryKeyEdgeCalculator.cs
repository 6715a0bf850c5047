/*
 * For an ALTER PRIMARY KEY change, collects the indices of ADD COLUMN changes on the same table
 * object as start nodes. Any other statement type gives an empty list.
 */
using Scripting;
using System.Collections.Generic;

namespace ScriptPlanning;

/// <summary>
/// Ensures the primary key change runs after ADD COLUMN on the same table.
/// </summary>
public class AlterPrimaryKeyEdgeCalculator : IEdgeCalculator
{
    public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
    {
        var scriptStatement = scriptChange.Statement;
        var startNodes = new List<int>();

        if (scriptStatement.StatementType == StatementType.AlterPrimaryKeyConstraint)
        {
            // XObject is taken first, and YObject is used only when XObject is null.
            var table = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as DatabaseObjects.ITable;
            foreach (var i in typeIndex.Of(StatementType.AddColumn))
            {
                var changeObj = allChanges[i];
                if (changeObj.Statement.StatementType == StatementType.AddColumn)
                {
                    var addColTable = (changeObj.Comparison.XObject ?? changeObj.Comparison.YObject) as DatabaseObjects.ITable;
                    // This is reference equality, so the ADD COLUMN change must point at the very
                    // same table instance. Two distinct objects with equal schema and name do not
                    // match.
                    if (ReferenceEquals(addColTable, table))
                    {
                        startNodes.Add(i);
                    }
                }
            }
        }

        return startNodes;
    }
}
