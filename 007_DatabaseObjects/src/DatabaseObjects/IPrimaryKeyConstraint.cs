/*
 * Describes a primary key as a unique constraint that also exposes a settable constraint name.
 */
namespace DatabaseObjects {
    public interface IPrimaryKeyConstraint : IUniqueConstraint {
        string ConstraintName { get; set; }
    }
}
