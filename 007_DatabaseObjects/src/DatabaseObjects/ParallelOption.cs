/*
 * Lists the parallel modes of a function; UNSAFE is the zero value and so the default.
 */
namespace DatabaseObjects {
    public enum ParallelOption {
        UNSAFE,RESTRICTED,SAFE
    }
}
