/*
 * Describes a tablespace by its read-only owner and location, plus its privileges.
 */
namespace DatabaseObjects {
    public interface ITableSpace : INameable, IPrivileageable {
        string Owner { get; }
        string Location { get; }
    }
}
