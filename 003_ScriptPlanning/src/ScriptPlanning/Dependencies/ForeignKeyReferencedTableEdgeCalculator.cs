/*
 * For a create-table change, returns the positions of the CreateTable changes that create the
 * tables its foreign keys reference. Keys pointing at the table itself are dropped with no
 * fallback, so a table whose only keys are self-references yields an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;

namespace ScriptPlanning {
    public class ForeignKeyReferencedTableEdgeCalculator : IEdgeCalculator {
        public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex) {
            var statement = scriptChange.Statement;
            var ret = new List<int>();
            if (statement.StatementType == StatementType.CreateTable) {
                var tableBeingCreated = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as ITable;
                var fks = tableBeingCreated.ForeignKeyConstraints.Where(
                    fk => fk.ReferencedTableSchema != tableBeingCreated.SchemaName || fk.ReferencedTable != tableBeingCreated.Name
                );
                foreach (var fk in fks) {
                    var tableIndexes = typeIndex.Of(StatementType.CreateTable);
                    // Only referenced tables created in the same change list are found. A key to
                    // an existing table adds nothing, and two keys to one table add its position
                    // twice.
                    foreach (var i in tableIndexes) {
                        var dependentScriptChange = allChanges[i];
                        if (dependentScriptChange.Statement.StatementType == StatementType.CreateTable) {
                            var changeTable = ( dependentScriptChange.Comparison.XObject ?? dependentScriptChange.Comparison.YObject ) as ITable;
                            if (changeTable.SchemaName == fk.ReferencedTableSchema && changeTable.Name == fk.ReferencedTable) {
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
