/*
 * Lists the actions taken on a referenced-key update or delete; NoAction is the zero default.
 */
namespace DatabaseObjects {
    public enum ReferencedColumnChangeActionType {
        NoAction, 
        Restrict,
        Cascade,
        SetNull,
        SetDefault,
    }
}
