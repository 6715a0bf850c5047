/*
 * Lists the trigger granularities; STATEMENT is the zero value and so the default.
 */
namespace DatabaseObjects {
    public enum TriggerForEach {
        STATEMENT,ROW
    }
}
