using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace DraraVia.Controllers
{
    public class NewDeploymentOptions
    {
        /// <summary>
        /// Defaults to an empty list. [Required] only rejects null, so an empty list passes
        /// validation.
        /// </summary>
        [Required]
        public List<int> IncludedChanges { get; set; } = new();

        /// <summary>
        /// Id of the stored connection details used to deploy.
        /// </summary>
        [Required]
        public int ConnectionDetailsId { get; set; }

        /// <summary>
        /// [Required] on a non-nullable int never fails, so a missing value binds as 0. The same
        /// holds for ComparisonResultId and Direction.
        /// </summary>
        [Required]
        public int DraftId { get; set; }

        [Required]
        public int ComparisonResultId { get; set; }

        [Required]
        public ScriptPlanning.ScriptingDirection Direction { get; set; }

        /// <summary>
        /// Project the comparison was launched from, if any.
        /// </summary>
        public int? ProjectId { get; set; }

        /// <summary>
        /// SQL run BEFORE the generated deploy statements. Null/empty = none.
        /// </summary>
        public string PreDeployScript { get; set; }

        /// <summary>
        /// SQL run AFTER the generated deploy statements, and before the final statement. Null/empty = none.
        /// </summary>
        public string PostDeployScript { get; set; }
    }
}
