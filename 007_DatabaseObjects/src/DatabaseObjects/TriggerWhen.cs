/*
 * Lists the trigger timings; BEFORE is the zero value and so the default.
 */
namespace DatabaseObjects {
    public enum TriggerWhen {
        BEFORE, AFTER, INSTEAD
    }
}
