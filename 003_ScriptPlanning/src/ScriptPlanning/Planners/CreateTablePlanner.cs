/*
 * Plans each table to be created. It adds one CREATE TABLE statement written from the table and
 * options, then row-level security statements when the table has them switched on. The table is
 * read from the comparison, X first and then Y.
 */
using Comparison;
using DatabaseObjects;
using Scripting;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning {
    public class CreateTablePlanner : Planner {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, IComparisonModelsQuerier comparisonModelsQuerier) {
            ObjectsToBeCreated<ITable>(script).ForEach(
                c => {
                    var t = ((c.XObject ?? c.YObject) as ITable);
                    var statement = new ScriptStatement(StatementType.CreateTable, CreateTableSqlWriter.Write(t, scriptingOptions));
                    // The statement is registered against the table's foreign key constraints as
                    // well as the table itself, with the keys first.
                    script.AddScriptStatement(statement, [.. t.ForeignKeyConstraints, t], c);

                    // The security statements are added after the create statement, enabling
                    // before forcing. Each is built from a difference that sets its flag to true,
                    // and nothing is emitted for a flag that is false.
                    if (t.RowLevelSecurityEnabled) {
                        var rlsEnabledStatement = new AlterTableRowLevelSecurityEnabled().Build(
                            new RowLevelSecurityEnabledDifference {
                                Name = t.Name,
                                SchemaName = t.SchemaName,
                                RowLevelSecurityEnabled = true
                            }
                        );
                        script.AddScriptStatement(new ScriptStatement(rlsEnabledStatement, StatementType.AlterTableRowLevelSecurityEnabled), t, c);
                    }
                    if (t.RowLevelSecurityForced) {
                        var rlsForcedStatement = new AlterTableRowLevelSecurityForced().Build(
                            new RowLevelSecurityForcedDifference {
                                Name = t.Name,
                                SchemaName = t.SchemaName,
                                RowLevelSecurityForced = true
                            }
                        );
                        script.AddScriptStatement(new ScriptStatement(rlsForcedStatement, StatementType.AlterTableRowLevelSecurityForced), t, c);
                    }


                }
            );
        }
    }
}
