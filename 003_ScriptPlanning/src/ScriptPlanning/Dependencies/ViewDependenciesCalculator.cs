/*
 * For a create-view change, returns the positions of the changes linked to the view. These are
 * creations of views, materialized views and functions it references; creations, added columns or
 * column type changes on tables it references; and drops of a view with the same schema and name.
 * Candidates come from the type index. Each is kept only when the referenced kind, the statement
 * type, the schema and the name all agree.
 */
using System.Collections.Generic;
using DatabaseObjects;

namespace ScriptPlanning {
    public class ViewDependenciesCalculator : IEdgeCalculator {
        public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex) {
            var statement = scriptChange.Statement;
            var ret = new List<int>();
            if (statement.StatementType == StatementType.CreateView) {
                var view = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as IView;
                // If the comparison object is not a view, or the view has no reference list, this
                // returns an empty result. Such a view therefore also gets no link to a matching
                // DropView.
                if (view?.ReferencedObjects == null) {
                    return ret;
                }
                foreach (var refObj in view.ReferencedObjects) {
                    // AlterColumnDatatype is a candidate here, so a column type change on a
                    // referenced table is returned as well.
                    var depTypeIndexes = typeIndex.OfAny(
                        StatementType.CreateView,
                        StatementType.CreateTable,
                        StatementType.AddColumn,
                        StatementType.AlterColumnDatatype,
                        StatementType.CreateMaterializedView,
                        StatementType.CreateFunction
                    );
                    foreach (var i in depTypeIndexes) {
                        var dependentScriptChange = allChanges[i];
                        if (refObj.ReferencedObjectType == ReferencedObjectType.View &&
                            dependentScriptChange.Statement.StatementType == StatementType.CreateView) {
                            var changeView = (dependentScriptChange.Comparison.XObject ?? dependentScriptChange.Comparison.YObject) as IView;
                            if (changeView.SchemaName == refObj.ReferencedObject.SchemaName && changeView.Name == refObj.ReferencedObject.Name) {
                                ret.Add(i);
                            }
                        } else if (refObj.ReferencedObjectType == ReferencedObjectType.Table &&
                            (dependentScriptChange.Statement.StatementType == StatementType.CreateTable || dependentScriptChange.Statement.StatementType == StatementType.AddColumn
                             || dependentScriptChange.Statement.StatementType == StatementType.AlterColumnDatatype)) {
                            var changeTable = (dependentScriptChange.Comparison.XObject ?? dependentScriptChange.Comparison.YObject) as ITable;
                            if (changeTable.SchemaName == refObj.ReferencedObject.SchemaName && changeTable.Name == refObj.ReferencedObject.Name) {
                                ret.Add(i);
                            }
                        } else if (refObj.ReferencedObjectType == ReferencedObjectType.MView &&
                            dependentScriptChange.Statement.StatementType == StatementType.CreateMaterializedView) {
                            var changeView = (dependentScriptChange.Comparison.XObject ?? dependentScriptChange.Comparison.YObject) as IMaterializedView;
                            if (changeView.SchemaName == refObj.ReferencedObject.SchemaName && changeView.Name == refObj.ReferencedObject.Name) {
                                ret.Add(i);
                            }
                        } else if (refObj.ReferencedObjectType == ReferencedObjectType.Function &&
                            dependentScriptChange.Statement.StatementType == StatementType.CreateFunction) {
                            // Functions are compared on BaseName rather than Name.
                            var changeFn = (dependentScriptChange.Comparison.XObject ?? dependentScriptChange.Comparison.YObject) as IFunction;
                            if (changeFn.SchemaName == refObj.ReferencedObject.SchemaName && changeFn.BaseName == refObj.ReferencedObject.Name) {
                                ret.Add(i);
                            }
                        }
                    }
                }

                // A DropView for a view with this view's schema and name is also returned, linking
                // a drop and a create of the same view. The dropped view is read from X first,
                // then Y.
                foreach (var i in typeIndex.Of(StatementType.DropView)) {
                    var dependentScriptChange = allChanges[i];
                    if (dependentScriptChange.Statement.StatementType == StatementType.DropView) {
                        var dropView = (dependentScriptChange.Comparison.XObject as IView) ?? (dependentScriptChange.Comparison.YObject as IView);
                        if (dropView.SchemaName == view.SchemaName && dropView.Name == view.Name) {
                            ret.Add(i);
                        }
                    }
                }

            }
            return ret;
        }
    }
}
