/*
 * Serializes a script plan and its changes for JSON transport and rebuilds them afterwards.
 * ScriptPlanDto copies the plan's direction and wraps each change in a ScriptChangeDto. ToScript
 * rebuilds the plan from FullComparison and then appends the rebuilt changes in order.
 */
using Comparison;
using DatabaseObjects;
using Newtonsoft.Json;
using ScriptPlanning;
using System.Collections.Generic;
using System.Linq;

namespace DraraVia.Dto
{
    public class ScriptPlanDto
    {
        /// <summary>
        /// FullComparison is not set here, so it must be assigned before ToScript is called, or
        /// ToScript will fail on the null value.
        /// </summary>
        public ScriptPlanDto(ScriptPlan script)
        {
            ScriptingDirection = script.Direction;
            Changes = script.Changes.Select(c => new ScriptChangeDto(c)).ToList();
        }

        [JsonConstructor]
        public ScriptPlanDto()
        {
        }

        public ScriptingDirection ScriptingDirection { get; set; }
        public List<ScriptChangeDto> Changes { get; set; }
        public FullComparisonDto FullComparison { get; set; }

        public ScriptPlan ToScript()
        {
            var script = new ScriptPlan(FullComparison.ToFullComparison(), ScriptingDirection);
            // Changes must be non-null; each is rebuilt and added in list order.
            Changes.ForEach(c => script.Changes.Add(c.ToScriptChange()));

            return script;
        }

    }

    public class ScriptChangeDto
    {
        public ScriptChangeDto(ScriptChange scriptChange)
        {
            // A null comparison stays null, which later makes ToScriptChange use the
            // statement-only constructor.
            Comparisons = scriptChange.Comparison == null ? null : new ComparisonDto(scriptChange.Comparison);
            // These lists are shared by reference with the source change rather than copied.
            Differences = scriptChange.Differences;
            Statement = scriptChange.Statement;
            AffectedObjects = scriptChange.AffectedObjects;
        }

        [JsonConstructor]
        public ScriptChangeDto()
        {
        }

        public ComparisonDto Comparisons { get; set; }
        public List<IDifference> Differences { get; set; }
        public ScriptStatement Statement { get; set; }
        public List<INameable> AffectedObjects { get; set; }

        public ScriptChange ToScriptChange()
        {
            // Without a comparison, only the statement is restored; affected objects and
            // differences are dropped.
            if (Comparisons == null)
            {
                return new ScriptChange(Statement);
            }
            else
            {
                return new ScriptChange(Statement, Comparisons.ToComparison(), AffectedObjects, Differences);
            }
        }

    }
}
