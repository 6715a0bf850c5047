/*
 * Keeps formatted scripts in a static concurrent map keyed by sequential integer ids; AddDraft
 * stores one and returns its id, and GetDraft reads it back.
 */
using System.Collections.Concurrent;
using Scripting.Formatting;

namespace DraraVia.Controllers
{
    public class DraftScriptService : IDraftScriptService
    {
        /// <summary>
        /// Starts at -1 so the first Interlocked.Increment yields id 0.
        /// </summary>
        private static int m_LastId = -1;
        private static readonly ConcurrentDictionary<int, FormattedScript> m_Drafts = new ConcurrentDictionary<int, FormattedScript>();

        public int AddDraft(FormattedScript formattedScript)
        {
            var id = Interlocked.Increment(ref m_LastId);
            m_Drafts[id] = formattedScript;
            return id;
        }

        public FormattedScript GetDraft(int draftId)
        {
            return m_Drafts[draftId];
        }
    }

}
