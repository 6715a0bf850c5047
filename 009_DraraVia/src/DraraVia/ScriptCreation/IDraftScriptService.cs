/*
 * Declares storing a formatted script as a draft and reading it back by id.
 */
using Scripting.Formatting;

namespace DraraVia.Controllers;

public interface IDraftScriptService
{
    public FormattedScript GetDraft(int draftId);
    public int AddDraft(FormattedScript formattedScript);
}
