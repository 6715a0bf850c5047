/*
 * Adds the list of constrained column entries to the base constraint flags.
 */
namespace DatabaseObjects {
    public interface IColumnsConstraint : IConstraint {
        public List<IColumnName> Columns { get; }
    }
}
