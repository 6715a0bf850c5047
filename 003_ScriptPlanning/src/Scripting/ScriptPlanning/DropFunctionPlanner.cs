/*
 * Adds one drop statement for each function the base planner's ObjectsToBeDropped reports. A fresh
 * DropFunctionStatement builds each SQL text, and the statement is registered with the function
 * and its comparison.
 */
using DatabaseObjects;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;

namespace ScriptPlanning
{
    public class DropFunctionPlanner : Planner
    {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
        {
            var functionsToBeDropped = ObjectsToBeDropped<IFunction>(script);

            functionsToBeDropped.ForEach(c =>
            {
                // Uses X when present, otherwise Y.
                var function = (c.XObject ?? c.YObject) as IFunction;

                var builder = new DropFunctionStatement();
                var sqlText = builder.Build(function);

                var scriptStatement = new ScriptStatement(sqlText,
                    StatementType.DropFunction);

                script.AddScriptStatement(scriptStatement, function, c);
            });
        }
    }
}
