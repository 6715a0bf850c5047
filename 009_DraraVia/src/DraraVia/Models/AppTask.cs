/*
 * Holds the changing state of one background job. Each setter stores its value and then calls the
 * static OnChanged hook with the whole task. Id is fixed by the constructor and has no setter. The
 * constructor raises nothing, so a new task starts as Running without a notification.
 */
namespace DraraVia.Models;

/// <summary>
/// A background job's state, polled through /api/tasks and pushed as task:update events:
/// every change raises OnChanged.
/// </summary>
public class AppTask
{
	/// <summary>
	/// Shared by all tasks, and assigning it replaces the handler. While it is null, Changed does
	/// nothing, and the handler runs synchronously inside the setter.
	/// </summary>
	public static Action<AppTask> OnChanged { get; set; }

	private string m_JobId;
	private TaskStatus m_TaskStatus = TaskStatus.Running;
	private string m_ErrorMessage;
	private string m_ProgressMessage;
	private int m_NumProgressUpdates;
	private string m_LastNoticeMessage;
	private int? m_ResourceId;
	private ResourceType m_ResourceType;

	public AppTask(int id)
	{
		Id = id;
	}

	public int Id { get; }

	public string JobId { get => m_JobId; set { m_JobId = value; Changed(); } }
	public TaskStatus TaskStatus { get => m_TaskStatus; set { m_TaskStatus = value; Changed(); } }
	public string ErrorMessage { get => m_ErrorMessage; set { m_ErrorMessage = value; Changed(); } }
	public string ProgressMessage { get => m_ProgressMessage; set { m_ProgressMessage = value; Changed(); } }
	public int NumProgressUpdates { get => m_NumProgressUpdates; set { m_NumProgressUpdates = value; Changed(); } }
	public string LastNoticeMessage { get => m_LastNoticeMessage; set { m_LastNoticeMessage = value; Changed(); } }
	public int? ResourceId { get => m_ResourceId; set { m_ResourceId = value; Changed(); } }
	public ResourceType ResourceType { get => m_ResourceType; set { m_ResourceType = value; Changed(); } }

	/// <summary>
	/// There is no equality check, so setting a property to its current value still notifies, and
	/// setting three properties notifies three times.
	/// </summary>
	private void Changed() => OnChanged?.Invoke(this);
}
