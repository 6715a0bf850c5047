using System.Collections.Generic;
using ScriptPlanning;

namespace DraraVia.Models;

// The body of POST /api/scripts/draft (and /draft/prewarm): the change script of a comparison in one direction,
// of the chosen differences (ComparisonModel ids; none = every difference), with or without progress logging.
public class DraftScriptOptions
{
	public int ComparisonResultId { get; set; }
	public List<int> IncludedDifferences { get; set; } = new();
	public bool IncludeProgressLogging { get; set; }
	public ScriptingDirection Direction { get; set; } = ScriptingDirection.DeployingToY;
}
