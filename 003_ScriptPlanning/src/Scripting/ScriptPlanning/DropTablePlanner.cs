/*
 * Adds one drop-table statement for each table the base planner's ObjectsToBeDropped reports. A
 * fresh DropTableStatement builds each SQL text, and the statement is registered with the table
 * and its comparison.
 */
using Comparing.ComparableDatabaseObjects.Interfaces;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;

namespace ScriptPlanning
{
    public class DropTablePlanner : Planner
    {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
        {
            var tablesToBeDropped = ObjectsToBeDropped<ITable>(script);

            tablesToBeDropped.ForEach(c =>
            {
                // Uses X when present, otherwise Y.
                var table = (c.XObject ?? c.YObject) as ITable;

                var builder = new DropTableStatement();
                var sqlText = builder.Build(table);

                var scriptStatement = new ScriptStatement(sqlText,
                    StatementType.DropTable);

                script.AddScriptStatement(scriptStatement, table, c);
            });
        }
    }
}
