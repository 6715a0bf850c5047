/*
 * Holds the read-only deferral and validation flags that every constraint kind inherits.
 */
namespace DatabaseObjects {
    public interface IConstraint : INameable {
        bool Deferrable { get; }
        bool InitiallyDeferred { get; }
        bool Validated { get; }
    }
}
