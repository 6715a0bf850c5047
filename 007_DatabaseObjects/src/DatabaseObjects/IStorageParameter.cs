/*
 * Gives a read-only view of a named storage setting and its string value.
 */
namespace DatabaseObjects {
    public interface IStorageParameter : INameable {
        string Value { get; }
    }
}
