/*
 * Adds one create-database statement for each database the base planner's ObjectsToBeCreated
 * reports. Each database is wrapped in a ScriptableDatabase before its SQL is built, and every
 * statement is registered with its database and comparison.
 */
using Scripting.Statements.Create.Table;
using Scripting.Statements.Create.Database;
using Comparing.ComparableDatabaseObjects.Interfaces;
using Comparison;

namespace ScriptPlanning
{
    public class CreateDatabasePlanner : Planner
    {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
        {
            var databasesToBeCreated = ObjectsToBeCreated<IDatabase>(script);

            foreach (var c in databasesToBeCreated)
            {
                // Takes whichever side is non-null, preferring X.
                var database = (c.XObject ?? c.YObject) as IDatabase;
                
                var databaseToCreate = new ScriptableDatabase(database);

                var builder = new CreateDatabaseStatement();
                var sqlText = builder.Build(databaseToCreate);

                var scriptStatement = new ScriptStatement(sqlText, StatementType.CreateDatabase);

                script.AddScriptStatement(scriptStatement, database, c);
            }
        }
    }
}
