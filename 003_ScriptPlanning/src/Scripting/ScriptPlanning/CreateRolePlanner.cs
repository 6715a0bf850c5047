/*
 * Adds one create-role statement for each role the base planner's ObjectsToBeCreated reports. The
 * SQL writer receives only the role, and each statement is registered with the role and its
 * comparison.
 */
using DatabaseObjects;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;

namespace ScriptPlanning
{
    public class CreateRolePlanner : Planner
    {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
        {
            var rolesToBeCreated = ObjectsToBeCreated<IRole>(script);

            rolesToBeCreated.ForEach(c =>
            {
                // Uses X when present, otherwise Y.
                var role = (c.XObject ?? c.YObject) as IRole;

                var scriptStatement = new ScriptStatement(
                    StatementType.CreateRole, 
                    CreateRoleSqlWriter.Write(role)
                );

                script.AddScriptStatement(scriptStatement, role, c);
            });
        }
    }
}
