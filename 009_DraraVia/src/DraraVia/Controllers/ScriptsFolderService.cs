/*
 * Registers script folder locations under sequential ids in a static concurrent map shared by
 * every instance, so a folder chosen in one call can be looked up by id later.
 */
using System.Collections.Concurrent;
using System.IO;
using DraraVia.Models;

namespace DraraVia.Controllers
{
    public class ScriptsFolderService : IScriptsFolderService
    {
        private static int m_LastId = -1;
        private static readonly ConcurrentDictionary<int, DirectoryInfo> m_ScriptsFolders = new ConcurrentDictionary<int, DirectoryInfo>();

        public int AddScriptsFolder(DirectoryInfo scriptsFolderLocation)
        {
            var id = Interlocked.Increment(ref m_LastId);
            m_ScriptsFolders[id] = scriptsFolderLocation;
            return id;
        }

        public DirectoryInfo GetScriptsFolder(int scriptsFolderId)
        {
            // An id never returned by AddScriptsFolder makes the indexer throw
            // KeyNotFoundException.
            return m_ScriptsFolders[scriptsFolderId];
        }
    }
}
