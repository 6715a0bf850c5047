/*
 * Contract for writing the create scripts of one kind of catalog object under an output directory,
 * with progress reporting.
 */
using Catalogs;
using System;
using System.IO;

namespace ScriptPlanning
{
    public interface IObjectScriptsFolderCreator
    {
        void Create(PgCatalog pgCatalog, ScriptsFolderOptions scriptsFolderOptions, DirectoryInfo outputDirectory, Action<string> progressReporter);
    }
}
