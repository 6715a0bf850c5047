/*
 * Lists, fetches and deletes stored deployment records, and runs new deployments as Hangfire
 * background jobs tracked through a task. Post checks the licence, creates a task, enqueues
 * RunDeployment with the request's options, records the job id on the task and answers 202. Inside
 * the job, CreateScript wraps a stored draft, the deployer runs it against the chosen database,
 * and progress, notices and cancellation go through the task service. Unless cancelled, the job
 * saves a Deployment with the composed script text and sets the task's status and resource id. The
 * read endpoints attach summaries of the comparisons taken before and after each deployment.
 */
using Hangfire;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using DraraVia.Models;
using DraraVia.Services;
using ScriptPlanning;
using Scripting.Formatting;
using Utils;
using WebApplication1;
using TaskStatus = DraraVia.Models.TaskStatus;

namespace DraraVia.Controllers;

[Route("api/[controller]")]
public class DeploymentsController : Controller
{
    /// <summary>
    /// Route name of the single-deployment endpoint, so other code can build links to it.
    /// </summary>
    internal const string GET_DEPLOYMENT_ROUTE = "GetDeployment";
    private readonly PgCompareContext m_Context;
    private readonly IDbContextCreator m_DbContextCreator;
    private readonly IDeployer m_Deployer;
    private readonly IDraftScriptService m_DraftScriptService;
    private readonly ILicenceService m_LicenceService;
    private readonly ILogger<DeploymentsController> m_Logger;
    private readonly IChangeScriptCreator m_ScriptCreator;
    private readonly IScriptFormatter m_ScriptFormatter;
    private readonly ISentryLogger m_SentryLogger;
    private readonly ITaskService m_TaskService;

    public DeploymentsController(PgCompareContext connectionContext, IDeployer deployer, IChangeScriptCreator scriptCreator,
        IScriptFormatter scriptFormatter, IDbContextCreator dbContextCreator, ITaskService taskService, IDraftScriptService draftScriptService,
        ILicenceService licenceService, ILogger<DeploymentsController> logger, ISentryLogger sentryLogger)
    {
        m_Context = connectionContext;
        m_LicenceService = licenceService;
        m_Deployer = deployer;
        m_ScriptCreator = scriptCreator;
        m_DraftScriptService = draftScriptService;
        m_ScriptFormatter = scriptFormatter;
        m_DbContextCreator = dbContextCreator;
        m_TaskService = taskService;
        m_Logger = logger;
        m_SentryLogger = sentryLogger;
    }

    [HttpGet]
    public IActionResult Get()
    {
        // Deployments are loaded into memory first because the projection issues further
        // comparison lookups for each one.
        return new JsonResult(m_Context.Deployments.ToList().Select(d => GetDeploymentObject(d)).ToList())
        {
            StatusCode = 200,
        };
    }

    /// <summary>
    /// Success is true only for the Success status; CreatedAt is formatted with the general short
    /// date/time pattern of the current culture.
    /// </summary>
    private object GetDeploymentObject(Deployment d)
    {
        var deployment = new
        {
            d.ScriptText,
            Success = d.DeploymentResult == DeploymentStatus.Success,
            d.Id,
            d.ErrorMessage,
            d.TargetName,
            d.DatabaseName,
            d.NumChanges,
            CreatedAt = d.CreatedAt.ToString("g"),
            d.ProjectId,
            d.ComparisonBeforeDeployId,
            d.ReComparisonAfterDeployId,
        };

        var comparisonModelBefore = m_Context.Comparisons.Find(d.ComparisonBeforeDeployId);
        // The after-deploy comparison is looked up only when its id is set; a missing comparison
        // becomes null in the response.
        var comparisonModelAfter = d.ReComparisonAfterDeployId is not null
            ? m_Context.Comparisons.Find(d.ReComparisonAfterDeployId)
            : null;

        return new
        {
            deployment.Id,
            deployment.ProjectId,
            Deployment = deployment,
            CompareBeforeDeploy = GetComparisonObject(comparisonModelBefore),
            CompareAfterDeploy = GetComparisonObject(comparisonModelAfter),
        };
    }

    private object? GetComparisonObject(ComparisonResult? c)
    {
        if (c is null)
        {
            return null;
        }

        return new
        {
            c.Id,
            CreatedAt = c.CreatedAt.ToString("g"),
            c.Status,
            c.ProjectId,
            c.XSnapshotId,
            c.YSnapshotId,
            c.InProgress,
        };
    }

    /// <summary>
    /// Returns null when the id is unknown, which Get turns into 404.
    /// </summary>
    private object? GetDeploymentObject(int id)
    {
        var deployment = FindDeployment(id);
        if (deployment is null)
        {
            return null;
        }

        return GetDeploymentObject(deployment);
    }

    [HttpGet("{id}", Name = GET_DEPLOYMENT_ROUTE)]
    public IActionResult Get(int id)
    {
        var result = GetDeploymentObject(id);
        if (result is null)
        {
            return NotFound();
        }

        return new JsonResult(result)
        {
            StatusCode = 200,
        };
    }

    [HttpPost]
    public IActionResult Post([FromBody] NewDeploymentOptions newDeploymentOptions)
    {
        var licenceInfo = m_LicenceService.GetLicenceInfo();
        // With an inactive licence no job or task is created and the response is a 200 JSON body
        // with Success false.
        if (!licenceInfo.LicenceActive)
        {
            return new JsonResult(new
            {
                Success = false,
            });
        }

        // Once the job runs, it will create a Deployment object.
        var jobId = StartDeploymentJob(newDeploymentOptions.ConnectionDetailsId, newDeploymentOptions.ComparisonResultId, newDeploymentOptions.ProjectId, newDeploymentOptions.DraftId,
            newDeploymentOptions.Direction, newDeploymentOptions.IncludedChanges, newDeploymentOptions.PreDeployScript, newDeploymentOptions.PostDeployScript);

        // Answers 202 with a link to the GetTask route, using the Hangfire job id as TaskId, and
        // an empty body.
        return AcceptedAtRoute("GetTask", new
        {
            TaskId = jobId,
        }, new
        {
        });
    }

    private string StartDeploymentJob(int connectionDetailsId, int comparisonId, int projectId, int draftId, ScriptingDirection direction,
                              List<int> includedChanges, string preDeployScript, string postDeployScript)
    {
        // The task is created before enqueueing so its id can be captured in the job expression;
        // the job id is stored on the task only after Enqueue returns it.
        var task = m_TaskService.CreateTask();
        task.ResourceType = ResourceType.Deployment;

        // Hangfire records the method call and its argument values and invokes RunDeployment later
        // on a worker, outside this request.
        var jobId = BackgroundJob.Enqueue(() =>
            RunDeployment(task.Id, connectionDetailsId, comparisonId, projectId, draftId, direction, includedChanges, preDeployScript, postDeployScript));

        m_TaskService.UpdateTaskJobId(task.Id, jobId);

        return jobId;
    }

    public void RunDeployment(int taskId, int connectionDetailsId, int comparisonId, int projectId, int draftId,
        ScriptingDirection direction, List<int> includedChanges, string preDeployScript, string postDeployScript)
    {
        m_SentryLogger.Log("Deployment started");
        // A separate context from the creator is used for saving, since the job runs outside the
        // request that built this controller.
        var dbContext = m_DbContextCreator.Create();

        var script = CreateScript(comparisonId, projectId, draftId, direction, includedChanges);
        var connection = FindConnectionDetails(connectionDetailsId);
        var project = FindProject(projectId);

        var preScript = preDeployScript;
        var postScript = postDeployScript;

        // YToX deploys to the project's Y database and any other direction to the X database; the
        // cancellation callback re-reads the task each time it is called, so cancelling the task
        // is seen during the deployment.
        var deploymentResult = m_Deployer.Deploy(script, connection,
            direction == ScriptingDirection.YToX ? project.YDatabaseToCompare : project.XDatabaseToCompare,
            progress => m_TaskService.AddProgressMessage(taskId, progress),
            () =>
            {
                var task = m_TaskService.GetTaskById(taskId);
                return task.TaskStatus == TaskStatus.Cancelled;
            }, preScript, postScript, notice => m_TaskService.AddNoticeMessage(taskId, notice));

        // Don't save deployment record if cancelled - just exit quietly
        if (deploymentResult.DeploymentStatus == DeploymentStatus.Cancelled)
        {
            m_SentryLogger.Log("Deployment cancelled");
            return;
        }

        // Add header comment with execution timestamp
        var deployTimestamp = $"-- Deployed by PostgresCompare on {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC\n\n";
        var scriptWithTimestamp = deployTimestamp;

        if (!string.IsNullOrWhiteSpace(preScript))
        {
            scriptWithTimestamp += "-- PRE-DEPLOY\n" + preScript + "\n\n";
        }

        scriptWithTimestamp += script.GetScriptText();

        if (!string.IsNullOrWhiteSpace(postScript))
        {
            scriptWithTimestamp += "\n\n-- POST-DEPLOY\n" + postScript;
        }

        // Only the comparison taken before the deployment is linked here;
        // ReComparisonAfterDeployId is left unset.
        var dbDeployment = new Deployment
        {
            ProjectId = projectId,
            ConnectionDetailsId = connection.Id,
            DeploymentResult = deploymentResult.DeploymentStatus,
            ErrorMessage = deploymentResult.ErrorMessage,
            ScriptText = scriptWithTimestamp,
            TargetName = connection.Name,
            DatabaseName = deploymentResult.DatabaseName,
            NumChanges = script.NumChanges(),
            CreatedAt = DateTime.UtcNow,
            ComparisonBeforeDeployId = comparisonId,
        };

        dbContext.Deployments.Add(dbDeployment);
        // Saving first makes dbDeployment.Id hold the stored key before it is copied to the task.
        dbContext.SaveChanges();

        m_SentryLogger.Log("Deployment created");
        var taskModel = m_TaskService.GetTaskById(taskId);
        taskModel.ResourceId = dbDeployment.Id;
        // Only a Fail result marks the task Failed; every other saved result marks it Success.
        taskModel.TaskStatus = dbDeployment.DeploymentResult == DeploymentStatus.Fail ? TaskStatus.Failed : TaskStatus.Success;
        taskModel.ErrorMessage = dbDeployment.ErrorMessage;

        if (!string.IsNullOrWhiteSpace(dbDeployment.ErrorMessage))
        {
            m_Logger.LogError(dbDeployment.ErrorMessage, "Error while creating deployment");
            m_SentryLogger.Log(dbDeployment.ErrorMessage);
        }
    }

    /// <summary>
    /// Builds no new script: it wraps the stored draft text with the comparison id and the included
    /// change ids joined by commas, so [3, 7] becomes "3,7". Failures are logged to both loggers
    /// and rethrown.
    /// </summary>
    public ScriptResult CreateScript(int comparisonId, int projectId, int draftId, ScriptingDirection direction, List<int> includedChanges)
    {
        try
        {
            m_SentryLogger.Log("Script started");
            var formattedScript = m_DraftScriptService.GetDraft(draftId);

            var dbScript = new ScriptResult
            {
                ComparisonId = comparisonId,
                IncludedChanges = string.Join(",", includedChanges),
                FormattedScript = formattedScript,
                CreatedAt = DateTime.UtcNow,
                ProjectId = projectId,
            };

            return dbScript;
        }
        catch (Exception ex)
        {
            m_SentryLogger.LogException(ex);
            m_Logger.LogError(ex, "Error while creating script");
            throw;
        }
    }

    /// <summary>
    /// These lookups return null when no row matches the id.
    /// </summary>
    private ConnectionDetails? FindConnectionDetails(int id)
    {
        return m_Context.ConnectionDetails.FirstOrDefault(c => c.Id == id);
    }

    private Project? FindProject(int id)
    {
        return m_Context.Projects.FirstOrDefault(p => p.ProjectId == id);
    }

    private Deployment? FindDeployment(int id)
    {
        return m_Context.Deployments.FirstOrDefault(d => d.Id == id);
    }

    [HttpPut("{id}/retry")]
    public void Retry(int id)
    {
    }

    [HttpDelete("{id}")]
    public IActionResult Delete(int id)
    {
        var deployment = m_Context.Deployments.FirstOrDefault(d => d.Id == id);
        if (deployment is null)
        {
            return NotFound();
        }

        m_Context.Deployments.Remove(deployment);
        m_Context.SaveChanges();

        m_SentryLogger.Log("Deployment deleted");
        return Ok();
    }
}
