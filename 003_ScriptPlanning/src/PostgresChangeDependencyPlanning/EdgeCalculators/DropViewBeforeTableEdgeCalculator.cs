/*
 * When a table is dropped, returns the view drops whose referenced objects include that table.
 * Each DropView candidate from the type index is read as IView, and its ReferencedObjects are
 * searched for Table entries with the same schema and name.
 */
using System;
using System.Collections.Generic;

namespace ScriptPlanning
{
    public class DropViewBeforeTableEdgeCalculator : IEdgeCalculator
    {
        public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
        {
            var result = new List<int>();
            if (scriptChange.Statement.StatementType != StatementType.DropTable)
                return result;

            var table = (scriptChange.Comparison.YObject ?? scriptChange.Comparison.XObject) as DatabaseObjects.ITable;
            if (table == null)
                return result;

            foreach (var index in typeIndex.Of(StatementType.DropView))
            {
                // The type is checked again, so an index entry of another statement type is
                // skipped.
                if (allChanges[index].Statement.StatementType != StatementType.DropView)
                    continue;

                var view = (allChanges[index].Comparison.YObject as DatabaseObjects.IView)
                           ?? (allChanges[index].Comparison.XObject as DatabaseObjects.IView);
                // Objects that are not views, or views with no reference list, are skipped.
                if (view?.ReferencedObjects == null)
                    continue;

                foreach (var rel in view.ReferencedObjects)
                {
                    // Only entries typed Table count, so a view that reaches the table through
                    // another view is not linked here.
                    if (rel.ReferencedObjectType != DatabaseObjects.ReferencedObjectType.Table)
                        continue;

                    if (rel.ReferencedObject.SchemaName == table.SchemaName
                        && rel.ReferencedObject.Name == table.Name)
                        result.Add(index);
                }
            }
            return result;
        }
    }
}
