/*
 * Describes a check constraint by its expression text and an inheritable flag, on top of the
 * deferral and validation flags.
 */
namespace DatabaseObjects {
    public interface ICheckConstraint: IConstraint, INameable {
        public string Expression { get; }
        public bool CanBeInherited { get; }
    }
}
