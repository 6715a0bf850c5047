/*
 * For a view being dropped, returns the other view and materialized-view drops that reference it.
 * The dropped view's schema and name are taken from its IView object. Each candidate from the type
 * index then has its ReferencedObjects searched for a View entry with that schema and name.
 * Candidates with no readable object or no reference list are passed over.
 */
using System;
using System.Collections.Generic;

namespace ScriptPlanning
{
    public class DropDependentBeforeViewEdgeCalculator : IEdgeCalculator
    {
        public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
        {
            var result = new List<int>();
            if (scriptChange.Statement.StatementType != StatementType.DropView)
                return result;

            var view = scriptChange.Comparison.YObject as DatabaseObjects.IView
                       ?? scriptChange.Comparison.XObject as DatabaseObjects.IView;
            if (view == null)
                return result;

            foreach (var index in typeIndex.OfAny(StatementType.DropView, StatementType.DropMaterializedView))
            {
                // Skips the change itself, so a view is never listed as depending on its own drop.
                if ((object)allChanges[index] == scriptChange)
                    continue;

                IList<DatabaseObjects.ViewReferencedObject> refs = null;
                if (allChanges[index].Statement.StatementType == StatementType.DropView)
                {
                    var depView = allChanges[index].Comparison.YObject as DatabaseObjects.IView
                                  ?? allChanges[index].Comparison.XObject as DatabaseObjects.IView;
                    refs = depView?.ReferencedObjects;
                }
                else if (allChanges[index].Statement.StatementType == StatementType.DropMaterializedView)
                {
                    var depMv = allChanges[index].Comparison.YObject as DatabaseObjects.IMaterializedView
                                ?? allChanges[index].Comparison.XObject as DatabaseObjects.IMaterializedView;
                    refs = depMv?.ReferencedObjects;
                }

                if (refs == null)
                    continue;

                foreach (var rel in refs)
                {
                    // Entries of any other referenced type, including MView, are ignored here.
                    if (rel.ReferencedObjectType != DatabaseObjects.ReferencedObjectType.View)
                        continue;

                    if (rel.ReferencedObject.SchemaName == view.SchemaName && rel.ReferencedObject.Name == view.Name)
                    {
                        result.Add(index);
                        // One match is enough, and breaking keeps the index from being added
                        // twice.
                        break;
                    }
                }
            }
            return result;
        }
    }
}
