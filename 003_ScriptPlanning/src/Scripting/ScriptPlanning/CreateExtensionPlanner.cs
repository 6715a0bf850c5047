/*
 * Adds one create-extension statement for each extension the base planner's ObjectsToBeCreated
 * reports. The SQL writer gets only the extension, not the scripting options, and each statement
 * is registered with its comparison.
 */
using DatabaseObjects;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;

namespace ScriptPlanning
{
    public class CreateExtensionPlanner : Planner
    {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
        {
            var extensionsToBeCreated = ObjectsToBeCreated<IExtension>(script);

            extensionsToBeCreated.ForEach(c =>
            {
                // Uses X when present, otherwise Y.
                var extension = (c.XObject ?? c.YObject) as IExtension;

                var scriptStatement = new ScriptStatement(
                    StatementType.CreateExtension, 
                    CreateExtensionSqlWriter.Write(extension)
                );

                script.AddScriptStatement(scriptStatement, extension, c);
            });
        }
    }
}
