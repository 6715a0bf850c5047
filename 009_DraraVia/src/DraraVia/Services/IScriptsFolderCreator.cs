/*
 * Declares creating a scripts folder at a directory path from a connection, with optional progress
 * and cancellation callbacks, returning a create result.
 */
using System;
using DraraVia.Models;
using ScriptPlanning;

namespace DraraVia.Services;

public interface IScriptsFolderCreator
{
    public ScriptPlanning.ScriptsFolderCreator.ScriptsFolderCreateResult CreateScriptsFolder(ConnectionDetails connectionDetails,
        string directoryPath,
        Action<string> progressReporter = null, Func<bool> shouldCancel = null);
}
