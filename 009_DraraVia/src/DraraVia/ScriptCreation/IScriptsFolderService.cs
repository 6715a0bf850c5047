/*
 * Declares registering a scripts folder location under an id and reading it back.
 */
using System.IO;

namespace DraraVia.Controllers;

public interface IScriptsFolderService
{
    int AddScriptsFolder(DirectoryInfo scriptsFolderLocation);
    DirectoryInfo GetScriptsFolder(int scriptsFolderId);
}
