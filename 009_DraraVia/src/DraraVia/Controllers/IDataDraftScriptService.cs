namespace DraraVia.Controllers
{
    /// <summary>
    /// Holds data-comparison draft scripts by id.
    /// </summary>
    public interface IDataDraftScriptService
    {
        /// <summary>Stores a new draft and returns its id.</summary>
        int AddDraft(string script);

        /// <summary>Returns the stored draft script, or null if none.</summary>
        string GetDraft(int draftId);
    }
}
