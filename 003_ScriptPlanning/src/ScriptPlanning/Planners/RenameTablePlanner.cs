/*
 * Emits a rename statement for each altered table comparison that differs and has a differing Name
 * property.
 */
using System.Linq;
using Comparison;
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning {
    public class RenameTablePlanner : Planner {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, IComparisonModelsQuerier comparisonModelsQuerier) {
            ObjectsToBeAltered<ITable>(script).Where(
                c => c.Status() == DiffStatus.Different && c.Differences.Any(d => d.PropertyName == "Name" && d.Status == DiffStatus.Different)
            ).ToList().ForEach(
                r => {
                    // The side being deployed from supplies the new name and schema, and the other
                    // side supplies the old ones. For example, when deploying to Y with X named
                    // orders_new and Y named orders, orders is renamed to orders_new. Any other
                    // direction swaps the sides.
                    var (source, target) = script.Direction == ScriptingDirection.DeployingToY ? (r.X, r.Y) : (r.Y, r.X);
                    var statement = new RenameTableStatement().Build(
                        new RenamedTableDifference {
                            NewName = source.Name,
                            NewSchema = source.SchemaName,
                            OldName = target.Name,
                            OldSchema = target.SchemaName
                        }
                    );

                    var scriptStatement = new ScriptStatement(statement, StatementType.RenameTable);
                    script.AddScriptStatement(scriptStatement, source, r);
                }
            );
        }
    }
}
