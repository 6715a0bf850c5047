/*
 * When a table, view or materialized view is dropped, returns every trigger drop on that relation.
 * The relation's schema and name are read from the dropped object, and an uncastable object ends
 * the method with an empty list. All changes are then scanned for trigger drops whose ITrigger
 * SchemaName and RelationName equal those values.
 */
using System;
using System.Collections.Generic;
using DatabaseObjects;

namespace ScriptPlanning
{
    public class DropTriggerBeforeRelationEdgeCalculator : IEdgeCalculator
    {
        public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
        {
            var result = new List<int>();

            var type = scriptChange.Statement.StatementType;
            string schema, name;
            if (type == StatementType.DropTable)
            {
                var table = (scriptChange.Comparison.YObject ?? scriptChange.Comparison.XObject) as ITable;
                if (table == null) return result;
                schema = table.SchemaName; name = table.Name;
            }
            else if (type == StatementType.DropView)
            {
                var view = (scriptChange.Comparison.YObject ?? scriptChange.Comparison.XObject) as IView;
                if (view == null) return result;
                schema = view.SchemaName; name = view.Name;
            }
            else if (type == StatementType.DropMaterializedView)
            {
                var mv = (scriptChange.Comparison.YObject ?? scriptChange.Comparison.XObject) as IMaterializedView;
                if (mv == null) return result;
                schema = mv.SchemaName; name = mv.Name;
            }
            else
            {
                return result;
            }

            // The type index is not used here. The whole list is walked and filtered by
            // IsTriggerDrop, so the cost grows with the total number of changes.
            for (int index = 0; index < allChanges.Count; index++)
            {
                if (!allChanges[index].Statement.StatementType.IsTriggerDrop)
                    continue;

                var trigger = allChanges[index].Comparison.YObject as ITrigger
                              ?? allChanges[index].Comparison.XObject as ITrigger;
                if (trigger == null)
                    continue;

                // Both names compare with case-sensitive ordinal equality, so a trigger on a
                // same-named relation in another schema is not returned.
                if (trigger.SchemaName == schema && trigger.RelationName == name)
                    result.Add(index);
            }
            return result;
        }
    }
}
