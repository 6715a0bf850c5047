/*
 * Lists the trigger event kinds; INSERT is the zero value.
 */
namespace DatabaseObjects {
    public enum TriggerEvent {
        INSERT,UPDATE,DELETE,TRUNCATE
    }
}
