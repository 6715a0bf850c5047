/*
 * Describes a unique constraint, adding an index tablespace and storage parameters to its columns.
 */
namespace DatabaseObjects {
    public interface IUniqueConstraint : IColumnsConstraint {
        string IndexTablespace { get; }
        List<IStorageParameter> StorageParameters { get; set; }
    }
}
