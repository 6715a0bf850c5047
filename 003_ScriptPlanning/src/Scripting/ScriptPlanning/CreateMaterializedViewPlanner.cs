/*
 * Adds one create statement for each materialized view the base planner's ObjectsToBeCreated
 * reports. The scripting options are passed to the SQL writer, and each statement is registered
 * with its view and comparison.
 */
using DatabaseObjects;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;

namespace ScriptPlanning
{
    public class CreateMaterializedViewPlanner : Planner
    {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
        {
            var mViewsToBeCreated = ObjectsToBeCreated<IMaterializedView>(script);

            mViewsToBeCreated.ForEach(c =>
            {
                // Uses X when present, otherwise Y.
                var mView = (c.XObject ?? c.YObject) as IMaterializedView;

                var scriptStatement = new ScriptStatement(
                    StatementType.CreateMaterializedView,
                    CreateMaterializedViewSqlWriter.Write(mView, scriptingOptions)
                );

                script.AddScriptStatement(scriptStatement, mView, c);
            });
        }
    }
}
