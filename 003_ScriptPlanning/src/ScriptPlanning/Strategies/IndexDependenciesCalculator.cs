/*
 * For a CREATE INDEX or ADD EXCLUSION CONSTRAINT change, reads the change as an index. It returns
 * the indices of CREATE TABLE and CREATE MATERIALIZED VIEW changes whose schema and name equal the
 * index's SchemaName and TableName. This links the index to the creation of the relation it is
 * built on.
 */
using DatabaseObjects;
using Scripting;
using System.Collections.Generic;

namespace ScriptPlanning;

/// <summary>
/// HelperClass to get Dependencies for Index changes.
/// </summary>
public class IndexDependenciesCalculator : IEdgeCalculator
{
    public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
    {
        var scriptStatement = scriptChange.Statement;
        var startNodes = new List<int>();

        if (scriptStatement.StatementType == StatementType.CreateIndex ||
            scriptStatement.StatementType == StatementType.AddExclusionConstraint)
        {
            // An exclusion constraint change goes through the same IIndex cast, so its schema and
            // table are read through the same members.
            var @object = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as IIndex;

            foreach (var i in typeIndex.OfAny(StatementType.CreateTable, StatementType.CreateMaterializedView))
            {
                var changeObj = allChanges[i];
                if (changeObj.Statement.StatementType == StatementType.CreateTable)
                {
                    var tableObj = (changeObj.Comparison.XObject ?? changeObj.Comparison.YObject) as ITable;

                    // The index's own SchemaName is compared with the relation's schema, and
                    // TableName names the relation whether it is a table or a materialized view.
                    if (tableObj.SchemaName == @object.SchemaName && tableObj.Name == @object.TableName)
                    {
                        startNodes.Add(i);
                    }
                }
                else if (changeObj.Statement.StatementType == StatementType.CreateMaterializedView)
                {
                    var materializedViewObj = (changeObj.Comparison.XObject ?? changeObj.Comparison.YObject) as IMaterializedView;

                    if (materializedViewObj.SchemaName == @object.SchemaName && materializedViewObj.Name == @object.TableName)
                    {
                        startNodes.Add(i);
                    }
                }
            }
        }

        return startNodes;
    }
}
