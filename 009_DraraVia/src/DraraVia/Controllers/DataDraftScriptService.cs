using System.Collections.Concurrent;
using System.Threading;

namespace DraraVia.Controllers
{
    /// <summary>
    /// In-memory holder for data-comparison draft scripts, keyed by a
    /// sequential draft id.
    /// </summary>
    public class DataDraftScriptService : IDataDraftScriptService
    {
        private static readonly ConcurrentDictionary<int, string> s_Drafts = new();
        /// <summary>
        /// Starts at -1 so that the first Increment returns 0.
        /// </summary>
        private static int s_LastId = -1;

        public int AddDraft(string script)
        {
            // Interlocked gives each concurrent caller a distinct id. This class never removes
            // drafts.
            var id = Interlocked.Increment(ref s_LastId);
            s_Drafts[id] = script;

            return id;
        }

        public string GetDraft(int draftId)
        {
            // For an unknown id, draft stays null and null is returned.
            s_Drafts.TryGetValue(draftId, out var draft);
            return draft;
        }
    }
}
