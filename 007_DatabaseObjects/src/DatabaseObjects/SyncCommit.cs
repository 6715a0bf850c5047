/*
 * Lists the synchronous commit levels of a subscription; ON is the zero value.
 */
namespace DatabaseObjects {
    public enum SyncCommit {
        ON, REMOTE_APPLY, REMOTE_WRITE, LOCAL, OFF
    }
}
