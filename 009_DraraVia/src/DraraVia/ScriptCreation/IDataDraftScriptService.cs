/*
 * Declares storing a script string as a draft and reading it back by id.
 */
namespace DraraVia.Controllers;

public interface IDataDraftScriptService
{
    public int AddDraft(string script);
    string GetDraft(int draftId);
}
