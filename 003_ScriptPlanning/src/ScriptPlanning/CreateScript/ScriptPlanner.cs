/*
 * Builds a ScriptPlan by running each configured planner in turn over one shared plan. Later
 * planners see the changes added by earlier ones, so the order of the planners matters.
 */
using Scripting.Statements.Create.Table;
using System.Collections.Generic;

namespace ScriptPlanning
{
    public class ScriptPlanner
    {
        private IList<Planner> Planners { get; set; }

        public ScriptPlanner(IEnumerable<Planner> planners)
        {
            // Copies the sequence, so the planners and their order are fixed when the
            // ScriptPlanner is constructed.
            Planners = new List<Planner>(planners);
        }

        public ScriptPlan Plan(
            IEnumerable<Comparison.Comparison> comparisons,
            ScriptingDirection scriptingDirection = ScriptingDirection.DeployingToY,
            ScriptingOptions scriptingOptions = null,
            IComparisonModelsQuerier comparisonModelsQuerier = null)
        {
            // Callers that pass no options get default ScriptingOptions.
            scriptingOptions ??= new ScriptingOptions();

            ScriptPlan scriptPlan = new ScriptPlan(comparisons, scriptingDirection);

            foreach (Planner planner in Planners)
            {
                planner.Plan(scriptPlan, scriptingOptions, comparisonModelsQuerier);
            }

            return scriptPlan;
        }
    }
}
