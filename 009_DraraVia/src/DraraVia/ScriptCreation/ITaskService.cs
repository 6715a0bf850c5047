/*
 * Declares task tracking: create a task, link it to a job id, look it up either way, post progress
 * or notice messages, and cancel it by its id string.
 */
using DraraVia.Models;

namespace DraraVia.Controllers;

public interface ITaskService
{
    AppTask CreateTask();

    AppTask GetTaskByJobId(string jobId);

    AppTask GetTaskById(int id);

    void AddProgressMessage(string jobId, string message);

    void UpdateTaskJobId(int taskId, string jobId);

    void AddProgressMessage(int taskId, string message);

    void AddNoticeMessage(int taskId, string message);

    void CancelTask(string id);
}
