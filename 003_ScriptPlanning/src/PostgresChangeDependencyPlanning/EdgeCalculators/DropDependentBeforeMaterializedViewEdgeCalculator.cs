/*
 * For a materialized view being dropped, collects the other view and materialized-view drops whose
 * definitions reference it. Candidates come from the type index. Each candidate's
 * referenced-object list is read from its view or materialized view and searched for an MView
 * entry with the same schema and name. Changes whose object cannot be cast, or that list no
 * references, are skipped.
 */
using System;
using System.Collections.Generic;

namespace ScriptPlanning
{
    public class DropDependentBeforeMaterializedViewEdgeCalculator : IEdgeCalculator
    {
        public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
        {
            var result = new List<int>();
            if (scriptChange.Statement.StatementType != StatementType.DropMaterializedView)
                return result;

            var mv = scriptChange.Comparison.YObject as DatabaseObjects.IMaterializedView
                     ?? scriptChange.Comparison.XObject as DatabaseObjects.IMaterializedView;
            if (mv == null)
                return result;

            foreach (var index in typeIndex.OfAny(StatementType.DropView, StatementType.DropMaterializedView))
            {
                // Reference comparison skips the current change, so a materialized view is never
                // returned as its own dependent.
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
                    // Only references marked MView count; a table or plain view of the same name
                    // does not match.
                    if (rel.ReferencedObjectType != DatabaseObjects.ReferencedObjectType.MView)
                        continue;

                    // Schema and name both compare with case-sensitive ordinal string equality.
                    if (rel.ReferencedObject.SchemaName == mv.SchemaName && rel.ReferencedObject.Name == mv.Name)
                    {
                        result.Add(index);
                        // Stopping at the first match adds each dependent index at most once, even
                        // when it references the view several times.
                        break;
                    }
                }
            }
            return result;
        }
    }
}
