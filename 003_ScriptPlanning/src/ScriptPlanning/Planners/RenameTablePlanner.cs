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
                    var statement = new RenameTableStatement().Build(
                        new RenamedTableDifference {
                            NewName = r.X.Name,
                            NewSchema = r.X.SchemaName,
                            OldName = r.Y.Name,
                            OldSchema = r.Y.SchemaName
                        }
                    );

                    var scriptStatement = new ScriptStatement(statement, StatementType.RenameTable);
                    script.AddScriptStatement(scriptStatement, r.XObject as ITable, r);
                }
            );
        }
    }
}
