/*
 * Names the kinds of access method; Index is the only member, so it is also the default value.
 */
namespace DatabaseObjects {
    public enum AccessMethodType {
        Index
    }
}
