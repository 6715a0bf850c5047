/*
 * Describes a schema by its read-only owner and its privilege list.
 */
namespace DatabaseObjects {
    public interface ISchema : INameable, IPrivileageable {
        string Owner { get; }
    }
}
