/*
 * Adds one create-domain statement for each domain the base planner's ObjectsToBeCreated reports.
 * The scripting options are passed to the SQL writer, and each statement is registered with its
 * domain and comparison.
 */
using DatabaseObjects;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;

namespace ScriptPlanning
{
    public class CreateDomainPlanner : Planner
    {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
        {
            var domainsToBeCreated = ObjectsToBeCreated<IDomain>(script);

            domainsToBeCreated.ForEach(c =>
            {
                // Uses X when present, otherwise Y.
                var domain = (c.XObject ?? c.YObject) as IDomain;

                var scriptStatement = new ScriptStatement(
                    StatementType.CreateDomain, 
                    CreateDomainSqlWriter.Write(domain, scriptingOptions)
                );

                script.AddScriptStatement(scriptStatement, domain, c);
            });
        }
    }
}
