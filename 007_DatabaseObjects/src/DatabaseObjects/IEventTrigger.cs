/*
 * Describes an event trigger that ties an event name to a function name, with an owner and an
 * enabled mode.
 */
namespace DatabaseObjects {
    public interface IEventTrigger : INameable {
        string EventName { get; set; }
        string FunctionName { get; set; }
        string Owner { get; set; }
        EventTriggerEnabledMode EnabledMode { get; set; }
    }
}
