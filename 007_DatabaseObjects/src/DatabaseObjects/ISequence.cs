/*
 * Describes a sequence by a data type name, 64-bit increment, bounds, start and cache values, an
 * owning column entry, a cycle flag and an owner.
 */
namespace DatabaseObjects {
    public interface ISequence : INameable, IPrivileageable {
        string Owner { get; set; }
        string DataType { get; set; }
        long Increment { get; set; }
        long MinValue { get; set; }
        long MaxValue { get; set; }
        long Start { get; set; }
        long Cache { get; set; }
        IColumnName OwnedByColumn { get; set; }
        bool Cycle { get; set; }
    }
}
