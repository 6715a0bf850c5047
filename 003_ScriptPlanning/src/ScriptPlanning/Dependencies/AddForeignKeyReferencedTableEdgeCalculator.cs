/*
 * Finds, for an add-foreign-key change, the positions in allChanges of the CreateTable and
 * AddColumn changes on the tables it touches, and returns them as start nodes for that change. The
 * table comes from the comparison, X first and then Y. Its foreign keys are filtered, and each
 * kept key is matched against the type index's CreateTable and AddColumn positions. The same
 * position can appear more than once, because the owning table matches again for every kept key.
 */
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;

namespace ScriptPlanning {
    public class AddForeignKeyReferencedTableEdgeCalculator : IEdgeCalculator {
        public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex) {
            var statement = scriptChange.Statement;
            var startNodes = new List<int>();
            if (statement.StatementType == StatementType.AddForeignKeyConstraint) {
                var tableBeingCreated = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as ITable;
                var fks = tableBeingCreated.ForeignKeyConstraints.Where(
                    fk => fk.ReferencedTableSchema != tableBeingCreated.SchemaName || fk.ReferencedTable != tableBeingCreated.Name
                );
                // When every foreign key points back at its own table, the filter leaves nothing,
                // so all keys are used instead. A table with no foreign keys at all still yields
                // an empty list.
                if (!fks.Any()) fks = tableBeingCreated.ForeignKeyConstraints;
                foreach (var fk in fks) {
                    var tableAndAddColumnIndexes = typeIndex.OfAny(StatementType.CreateTable, StatementType.AddColumn);
                    foreach (var i in tableAndAddColumnIndexes) {
                        var dependentScriptChange = allChanges[i];
                        if (dependentScriptChange.Statement.StatementType == StatementType.CreateTable) {
                            var changeTable = ( dependentScriptChange.Comparison.XObject ?? dependentScriptChange.Comparison.YObject ) as ITable;
                            // Example: for changes [0 CreateTable customers, 1 CreateTable orders,
                            // 2 add FK orders→customers], change 2 gets [0, 1]. Position 0 matches
                            // the referenced table and position 1 matches the owning table.
                            if (changeTable.SchemaName == fk.ReferencedTableSchema && changeTable.Name == fk.ReferencedTable) {
                                startNodes.Add(i);
                            } else if (changeTable.SchemaName == tableBeingCreated.SchemaName && changeTable.Name == tableBeingCreated.Name) {
                                startNodes.Add(i);
                            }
                        } else if (dependentScriptChange.Statement.StatementType == StatementType.AddColumn) {
                            var changeTable = ( dependentScriptChange.Comparison.XObject ?? dependentScriptChange.Comparison.YObject ) as ITable;
                            if (changeTable.SchemaName == fk.ReferencedTableSchema && changeTable.Name == fk.ReferencedTable) {
                                startNodes.Add(i);
                            } else if (changeTable.SchemaName == tableBeingCreated.SchemaName && changeTable.Name == tableBeingCreated.Name) {
                                startNodes.Add(i);
                            }
                        }
                    }
                }
            }
            return startNodes;
        }
    }
}
