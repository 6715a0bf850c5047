/*
 * Lists the firing states of an event trigger; an unset value reads as Disabled.
 */
namespace DatabaseObjects {
    public enum EventTriggerEnabledMode {
        Disabled,
        Origin,
        Replica,
        Always,
    }
}
