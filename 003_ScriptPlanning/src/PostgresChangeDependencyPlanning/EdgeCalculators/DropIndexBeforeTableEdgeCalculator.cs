/*
 * When a table or materialized view is dropped, returns the drops of indexes and exclusion
 * constraints that belong to it. The dropped relation's schema and name are read first. Any other
 * statement type, or an object that cannot be cast, returns an empty list. Candidates from the
 * type index are read as IIndex and kept when their SchemaName and TableName equal those values.
 */
using System;
using System.Collections.Generic;
using DatabaseObjects;

namespace ScriptPlanning
{
    public class DropIndexBeforeTableEdgeCalculator : IEdgeCalculator
    {
        public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
        {
            var result = new List<int>();

            // Both values are assigned in every branch that goes on, since the else branch
            // returns.
            string schema, name;
            if (scriptChange.Statement.StatementType == StatementType.DropTable)
            {
                var table = (scriptChange.Comparison.YObject ?? scriptChange.Comparison.XObject) as ITable;
                if (table == null) return result;
                schema = table.SchemaName; name = table.Name;
            }
            else if (scriptChange.Statement.StatementType == StatementType.DropMaterializedView)
            {
                var mv = (scriptChange.Comparison.YObject ?? scriptChange.Comparison.XObject) as IMaterializedView;
                if (mv == null) return result;
                schema = mv.SchemaName; name = mv.Name;
            }
            else
            {
                return result;
            }

            foreach (var index in typeIndex.OfAny(StatementType.DropIndex, StatementType.DropExclusionConstraint))
            {
                var type = allChanges[index].Statement.StatementType;
                if (type != StatementType.DropIndex && type != StatementType.DropExclusionConstraint)
                    continue;

                // An exclusion-constraint drop is matched only if its object implements IIndex;
                // otherwise it is skipped.
                var obj = allChanges[index].Comparison.YObject as IIndex
                          ?? allChanges[index].Comparison.XObject as IIndex;
                if (obj == null)
                    continue;

                // Ordinal equality on both parts means an identically named table in another
                // schema does not match.
                if (obj.SchemaName == schema && obj.TableName == name)
                    result.Add(index);
            }
            return result;
        }
    }
}
