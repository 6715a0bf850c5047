/*
 * For a create-materialized-view change, returns the positions of the creations its referenced
 * objects rely on: materialized views, views, functions, and tables that are created or given new
 * columns. Each referenced object is checked against every candidate position from the type index.
 * A position is kept only when the referenced kind matches the statement type and the schema and
 * name are equal.
 */
using System.Collections.Generic;
using DatabaseObjects;

namespace ScriptPlanning {
    public class MaterializedViewDependenciesCalculator : IEdgeCalculator {
        public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex) {
            var statement = scriptChange.Statement;
            var ret = new List<int>();
            if (statement.StatementType == StatementType.CreateMaterializedView) {
                var mv = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as IMaterializedView;
                // If the comparison object is not a materialized view, or it has no reference
                // list, the result is empty.
                if (mv?.ReferencedObjects == null) {
                    return ret;
                }
                foreach (var refObj in mv.ReferencedObjects) {
                    // The candidate list is rebuilt and re-sorted for each referenced object. It
                    // holds only the five types handled below, so no other change is visited.
                    var depTypeIndexes = typeIndex.OfAny(
                        StatementType.CreateMaterializedView,
                        StatementType.CreateView,
                        StatementType.CreateTable,
                        StatementType.AddColumn,
                        StatementType.CreateFunction
                    );
                    foreach (var i in depTypeIndexes) {
                        var dependentScriptChange = allChanges[i];
                        if (refObj.ReferencedObjectType == ReferencedObjectType.MView &&
                            dependentScriptChange.Statement.StatementType == StatementType.CreateMaterializedView) {
                            var changeView = (dependentScriptChange.Comparison.XObject ?? dependentScriptChange.Comparison.YObject) as IMaterializedView;
                            if (changeView.SchemaName == refObj.ReferencedObject.SchemaName && changeView.Name == refObj.ReferencedObject.Name) {
                                ret.Add(i);
                            }
                        } else if (refObj.ReferencedObjectType == ReferencedObjectType.View &&
                            dependentScriptChange.Statement.StatementType == StatementType.CreateView) {
                            var changeView = (dependentScriptChange.Comparison.XObject ?? dependentScriptChange.Comparison.YObject) as IView;
                            if (changeView.SchemaName == refObj.ReferencedObject.SchemaName && changeView.Name == refObj.ReferencedObject.Name) {
                                ret.Add(i);
                            }
                        } else if (refObj.ReferencedObjectType == ReferencedObjectType.Table &&
                            (dependentScriptChange.Statement.StatementType == StatementType.CreateTable || dependentScriptChange.Statement.StatementType == StatementType.AddColumn)) {
                            var changeTable = (dependentScriptChange.Comparison.XObject ?? dependentScriptChange.Comparison.YObject) as ITable;
                            if (changeTable.SchemaName == refObj.ReferencedObject.SchemaName && changeTable.Name == refObj.ReferencedObject.Name) {
                                ret.Add(i);
                            }
                        } else if (refObj.ReferencedObjectType == ReferencedObjectType.Function &&
                            dependentScriptChange.Statement.StatementType == StatementType.CreateFunction) {
                            var changeFn = (dependentScriptChange.Comparison.XObject ?? dependentScriptChange.Comparison.YObject) as IFunction;
                            // Functions are compared on BaseName, not Name. A referenced kind
                            // other than the four handled here matches nothing.
                            if (changeFn.SchemaName == refObj.ReferencedObject.SchemaName && changeFn.BaseName == refObj.ReferencedObject.Name) {
                                ret.Add(i);
                            }
                        }
                    }
                }
            }
            return ret;
        }
    }
}
