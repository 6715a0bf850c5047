/*
 * Tracks app tasks in static memory shared by all instances, indexed both by a numeric id and by a
 * job id string. CreateTask assigns the numeric id; UpdateTaskJobId must then link the task to its
 * job id before any job-id method (progress by job, CancelTask, GetTaskByJobId) can find it.
 * Progress and notice calls overwrite the latest message on the task, and progress calls also
 * count each update.
 */
using System.Collections.Concurrent;
using DraraVia.Models;

namespace DraraVia.Controllers
{
    public class TaskService : ITaskService
    {
        private static int m_LastId = -1;

        private static readonly ConcurrentDictionary<int, AppTask> m_Tasks =
            new ConcurrentDictionary<int, AppTask>();

        // Mapping from JobId to task
        private static readonly ConcurrentDictionary<string, AppTask> m_TasksByJobId =
            new ConcurrentDictionary<string, AppTask>();

        public void AddProgressMessage(string jobId, string message)
        {
            var task = GetTaskByJobId(jobId);
            task.ProgressMessage = message;
            task.NumProgressUpdates++;
        }

        public void AddProgressMessage(int taskId, string message)
        {
            var task = GetTaskById(taskId);
            task.ProgressMessage = message;
            task.NumProgressUpdates++;
        }

        public void AddNoticeMessage(int taskId, string message)
        {
            var task = GetTaskById(taskId);
            task.LastNoticeMessage = message;
        }

        public void CancelTask(string id)
        {
            var task = GetTaskByJobId(id);
            task.TaskStatus = Models.TaskStatus.Cancelled;
        }

        public AppTask CreateTask()
        {
            // Ids come from Interlocked.Increment on a counter starting at -1, so the first task
            // gets 0 and concurrent calls never share an id.
            var task = new AppTask(Interlocked.Increment(ref m_LastId));
            m_Tasks.TryAdd(task.Id, task);
            return task;
        }

        public AppTask GetTaskById(int id)
        {
            return m_Tasks[id];
        }

        public void UpdateTaskJobId(int taskId, string jobId)
        {
            var task = m_Tasks[taskId];
            task.JobId = jobId;
            m_TasksByJobId[jobId] = task;
        }

        public AppTask GetTaskByJobId(string jobId)
        {
            return m_TasksByJobId[jobId];
        }
    }
}
