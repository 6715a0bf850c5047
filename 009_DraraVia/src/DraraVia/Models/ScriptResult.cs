/*
 * Stores a generated script for a project and turns its comma-separated list of change indexes
 * into a count, full script text or separate statements through the formatted script. Each helper
 * reparses IncludedChanges on every call, and empty entries are dropped, so "3,,7" yields 3 and 7.
 */
using ScriptPlanning;
using Scripting.Formatting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraraVia.Models
{
    public class ScriptResult
    {
        public int Id { get; set; }

        public int ComparisonId { get; set; }

        public DateTime CreatedAt { get; set; }

        public int ProjectId { get; set; }

        public Project Project { get; set; }

        public ScriptPlan ScriptPlan { get; set; }
        public FormattedScript FormattedScript { get; set; }
        public string IncludedChanges { get; set; }

        public int NumChanges()
        {
            // Entries are parsed before counting, so a non-numeric entry throws instead of being
            // counted, and a null IncludedChanges throws as well.
            return IncludedChanges.Split(",", StringSplitOptions.RemoveEmptyEntries).Select(c => int.Parse(c)).Count();
        }

        public string GetScriptText()
        {
            // Indexes keep their stored order and any duplicates when handed to the formatted
            // script.
            var indexes = IncludedChanges.Split(",", StringSplitOptions.RemoveEmptyEntries).Select(c => int.Parse(c)).ToList();
            return FormattedScript.ScriptText(indexes);
        }

        public List<string> GetScriptStatements()
        {
            var indexes = IncludedChanges.Split(",", StringSplitOptions.RemoveEmptyEntries).Select(c => int.Parse(c)).ToList();
            return FormattedScript.ScriptStatements(indexes);
        }
    }
}
