/*
 * Adds one create-enum statement for each enum the base planner's ObjectsToBeCreated reports. The
 * scripting options are passed to the SQL writer, and each statement is registered with its enum
 * and comparison.
 */
using DatabaseObjects;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;

namespace ScriptPlanning
{
    public class CreateEnumPlanner : Planner
    {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
        {
            var enumsToBeCreated = ObjectsToBeCreated<IEnum>(script);

            enumsToBeCreated.ForEach(c =>
            {
                // Uses X when present, otherwise Y.
                var enumObject = (c.XObject ?? c.YObject) as IEnum;

                var scriptStatement = new ScriptStatement(
                     StatementType.CreateEnum, 
                    CreateEnumSqlWriter.Write(enumObject, scriptingOptions)
                );

                script.AddScriptStatement(scriptStatement, enumObject, c);
            });
        }
    }
}
