/*
 * Declares deploying a script result to a connection, with an optional target database, pre- and
 * post-deploy scripts, progress and notice callbacks, and a cancellation check.
 */
using System;
using DraraVia.Models;

namespace DraraVia.Controllers;

public interface IDeployer
{
    public DeploymentResult Deploy(ScriptResult scriptResult, ConnectionDetails connectionDetails,
        string databaseName = "", Action<string> progressReporter = null,
        Func<bool> shouldCancel = null, string preDeployScript = null, string postDeployScript = null,
        Action<string> noticeReporter = null);

}
