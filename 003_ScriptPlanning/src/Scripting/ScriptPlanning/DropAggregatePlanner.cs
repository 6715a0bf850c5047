/*
 * Adds one drop statement for each aggregate the base planner's ObjectsToBeDropped reports. A
 * fresh DropAggregateStatement builds each SQL text, and the statement is registered with the
 * aggregate and its comparison.
 */
using DatabaseObjects;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;

namespace ScriptPlanning
{
    public class DropAggregatePlanner : Planner
    {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
        {
            var aggregatesToBeDropped = ObjectsToBeDropped<IAggregate>(script);

            aggregatesToBeDropped.ForEach(c =>
            {
                // Uses X when present, otherwise Y.
                var aggregate = (c.XObject ?? c.YObject) as IAggregate;

                var builder = new DropAggregateStatement();
                var sqlText = builder.Build(aggregate);

                var scriptStatement = new ScriptStatement(sqlText,
                    StatementType.DropAggregate);

                script.AddScriptStatement(scriptStatement, aggregate, c);
            });
        }
    }
}
