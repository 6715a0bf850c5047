/*
 * Gives clients holding a Hangfire job id the state of the background task behind it: they can
 * poll progress, cancel the task, or read a status that redirects to the finished resource. It
 * also offers a ping that reports the version and an endpoint that ends the process. Tasks are
 * always found through ITaskService by job id. GetRouteForResourceType maps the task's
 * ResourceType to the name of the route that serves the resulting resource.
 */
using System;
using System.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using DraraVia.Models;

namespace DraraVia.Controllers
{
    [Route("api/[controller]")]
    public class TasksController : Controller
    {
        /// <summary>
        /// Route name of the progress endpoint, not of Get. SnapshotsController.Post points new
        /// snapshot jobs at this route.
        /// </summary>
        public const string GET_TASK_ROUTE = "GetTask";
        ITaskService m_TaskService;

        public TasksController(ITaskService taskService)
        {
            m_TaskService = taskService;
        }

        [HttpGet("ping")]
        public IActionResult Ping()
        {
            // Reports the assembly version of this controller's assembly, wrapped in an anonymous
            // object.
            return new OkObjectResult(new {Version = typeof(TasksController).Assembly.GetName().Version});
        }

        [HttpGet("kill")]
        public void Kill()
        {
            // Ends the hosting process at once, so the caller gets no normal response.
            Process.GetCurrentProcess().Kill();
        }

        [HttpGet("{id}")]
        public IActionResult Get(string id)
        {
            AppTask task = m_TaskService.GetTaskByJobId(id);
            // A status object is returned only while the task has no ResourceId and has not
            // succeeded. Any other task is redirected to its resource.
            if (!task.ResourceId.HasValue && task.TaskStatus != TaskStatus.Success)
            {
                return new OkObjectResult(new
                {
                    Running = task.TaskStatus == TaskStatus.Running,
                    Success = task.TaskStatus == TaskStatus.Success,
                    Cancelled = task.TaskStatus == TaskStatus.Cancelled,
                    Error = task.ErrorMessage,
                    Messages = new[] {task.ProgressMessage},
                    NumProgressUpdates = task.NumProgressUpdates
                });
            }
            var routeValues = new
            {
                id = task.ResourceId
            };
            // For example, a snapshot task whose ResourceId is 7 is redirected to
            // GET_SNAPSHOT_ROUTE, which is api/Snapshots/7.
            return new RedirectToRouteResult(GetRouteForResourceType(task.ResourceType), routeValues);
        }

        /// <summary>
        /// Unlike Get, this always returns status and never redirects. It also includes
        /// LastNoticeMessage and ResourceId, so a client can read the new resource id itself.
        /// </summary>
        [HttpGet("{id}/progress", Name = GET_TASK_ROUTE)]
        public IActionResult GetProgress(string id)
        {
            AppTask task = m_TaskService.GetTaskByJobId(id);
            return new OkObjectResult(new
            {
                Running = task.TaskStatus == TaskStatus.Running,
                Success = task.TaskStatus == TaskStatus.Success,
                Cancelled = task.TaskStatus == TaskStatus.Cancelled,
                Error = task.ErrorMessage,
                Messages = new[] {task.ProgressMessage},
                NumProgressUpdates = task.NumProgressUpdates,
                LastNoticeMessage = task.LastNoticeMessage,
                ResourceId = task.ResourceId
            });
        }

        [HttpGet("{id}/cancel")]
        public IActionResult CancelTask(string id)
        {
            // Always answers 200 once CancelTask returns. What cancelling means is left to the
            // task service.
            m_TaskService.CancelTask(id);
            return new OkResult();
        }

        private string GetRouteForResourceType(ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.Comparison:
                    return "GetComparison";
                case ResourceType.Deployment:
                    return "GetDeployment";
                case ResourceType.Snapshot:
                    return SnapshotsController.GET_SNAPSHOT_ROUTE;
                case ResourceType.Script:
                    return "GetScript";
                case ResourceType.DataComparison:
                    return "GetDataComparison";
                case ResourceType.ScriptsFolder:
                    return "GetScriptsFolder";
                default:
                    // A resource type without a mapped route throws instead of redirecting.
                    throw new InvalidOperationException($"No route for resource type {resourceType}");
            }
        }
    }
}
