/*
 * For a drop-table change, collects the positions of other table drops whose foreign keys
 * reference the dropped table, and of function drops whose return type is that table. These are
 * returned as start nodes for the change. Objects are read from each comparison with Y first, then
 * X.
 */
using System.Collections.Generic;
using DatabaseObjects;

namespace ScriptPlanning {
    public class DropTableForeignKeyReferencedTableEdgeCalculator : IEdgeCalculator {
        public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex) {
            var statement = scriptChange.Statement;
            var ret = new List<int>();
            if (statement.StatementType == StatementType.DropTable) {
                var tableBeingDropped = (scriptChange.Comparison.YObject ?? scriptChange.Comparison.XObject) as ITable;
                var tableAndDropFunIndexes = typeIndex.OfAny(StatementType.DropTable, StatementType.DropFunction);
                foreach (var i in tableAndDropFunIndexes) {
                    var dependentScriptChange = allChanges[i];
                    if (dependentScriptChange.Statement.StatementType == StatementType.DropTable) {
                        var changeTable = (dependentScriptChange.Comparison.YObject ?? dependentScriptChange.Comparison.XObject) as ITable;
                        foreach (var fk in changeTable.ForeignKeyConstraints) {
                            // ReferenceEquals skips the change itself, so a self-referencing key
                            // does not link a drop to itself. A table with two keys to the dropped
                            // table adds its position twice.
                            if (!ReferenceEquals(dependentScriptChange, scriptChange) && tableBeingDropped.SchemaName == fk.ReferencedTableSchema && tableBeingDropped.Name == fk.ReferencedTable) {
                                ret.Add(i);
                            }
                        }
                    } else if (dependentScriptChange.Statement.StatementType == StatementType.DropFunction) {
                        var changeObj = (dependentScriptChange.Comparison.YObject ?? dependentScriptChange.Comparison.XObject) as IFunction;
                        // Names and schemas are compared with ordinal, case-sensitive string
                        // equality.
                        if (changeObj.ReturnType == tableBeingDropped.Name && tableBeingDropped.SchemaName == changeObj.ReturnTypeSchema) {
                            ret.Add(i);
                        }
                    }
                }
            }
            return ret;
        }
    }
}
