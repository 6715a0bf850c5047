/*
 * Declares a creator given a catalog, folder options and output directory, reporting progress as
 * strings.
 */
using Catalogs;

namespace ScriptPlanning;

public interface IObjectScriptsFolderCreator
{
    void Create(PgCatalog pgCatalog, ScriptsFolderOptions scriptsFolderOptions, DirectoryInfo outputDirectory, Action<string> progressReporter);
}
