using System.Collections.Generic;

namespace DraraVia.Models;

// The body of POST /api/scripts/text: a draft and the indexes of its statements to put in the text.
public class ScriptTextOptions
{
	public int DraftId { get; set; }
	public List<int> IncludedChanges { get; set; } = new();
}
