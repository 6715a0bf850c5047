/*
 * Lists a task's states: still running, or ended in success, failure or cancellation.
 */
namespace DraraVia.Models;

public enum TaskStatus
{
    Running,
    Success,
    Fail,
    Cancelled
}
