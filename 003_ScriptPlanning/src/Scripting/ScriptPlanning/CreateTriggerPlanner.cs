/*
 * Adds one create-trigger statement for each trigger the base planner's ObjectsToBeCreated
 * reports. The SQL writer receives only the trigger, and each statement is registered with the
 * trigger and its comparison.
 */
using DatabaseObjects;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;

namespace ScriptPlanning
{
    public class CreateTriggerPlanner : Planner
    {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
        {
            var triggersToBeCreated = ObjectsToBeCreated<ITrigger>(script);

            triggersToBeCreated.ForEach(c =>
            {
                // Uses X when present, otherwise Y.
                var trigger = (c.XObject ?? c.YObject) as ITrigger;

                var scriptStatement = new ScriptStatement(
                    StatementType.CreateTrigger, 
                    CreateTriggerSqlWriter.Write(trigger)
                );

                script.AddScriptStatement(scriptStatement, trigger, c);
            });
        }
    }
}
