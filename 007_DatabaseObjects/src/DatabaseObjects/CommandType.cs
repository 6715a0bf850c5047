/*
 * Lists the commands a policy can cover; ALL is the zero value and so the default.
 */
namespace DatabaseObjects {
    public enum CommandType {
        ALL,SELECT,UPDATE,INSERT,DELETE
    }
}
