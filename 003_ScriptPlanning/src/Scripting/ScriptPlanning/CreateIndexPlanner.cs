/*
 * Adds one create-index statement for each index the base planner's ObjectsToBeCreated reports. A
 * fresh CreateIndexStatement builds the SQL for each index, and each statement is registered with
 * the index and its comparison.
 */
using DatabaseObjects;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;

namespace ScriptPlanning
{
    public class CreateIndexPlanner : Planner
    {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
        {
            var indexesToBeCreated = ObjectsToBeCreated<IIndex>(script);

            indexesToBeCreated.ForEach(c =>
            {
                // Uses X when present, otherwise Y.
                var index = (c.XObject ?? c.YObject) as IIndex;

                var builder = new CreateIndexStatement();
                var sqlText = builder.Build(index);

                var scriptStatement = new ScriptStatement(sqlText, StatementType.CreateIndex);

                script.AddScriptStatement(scriptStatement, index, c);
            });
        }
    }
}
