using DatabaseObjects;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;

namespace ScriptPlanning
{
    /// <summary>
    /// Adds a drop statement for each policy the comparison marks to be dropped.
    /// </summary>
    public class DropPolicyPlanner : Planner
    {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
        {
            var policiesToBeDropped = ObjectsToBeDropped<IPolicy>(script);

            policiesToBeDropped.ForEach(c =>
            {
                // A dropped object is set on one side only, so the non-null side is used.
                var policy = (c.XObject ?? c.YObject) as IPolicy;

                var builder = new DropPolicyStatement();
                var sqlText = builder.Build(policy);

                var scriptStatement = new ScriptStatement(sqlText,
                    StatementType.DropPolicy);

                script.AddScriptStatement(scriptStatement, policy, c);
            });
        }
    }
}
