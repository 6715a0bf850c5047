/*
 * Describes a domain built on a base DataType in DataTypeSchema, with the same size, nullability
 * and default fields that columns use.
 */
namespace DatabaseObjects {
    public interface IDomain : INameable {
        string Collation { get; set; }
        string DataType { get; set; }
        string DataTypeSchema { get; set; }
        int MaxLength { get; set; }
        int Precision { get; set; }
        int Scale { get; set; }
        int NumDimensions { get; set; }
        bool AllowsNull { get; set; }
        string Default { get; set; }
        string Owner { get; set; }
        /// <summary>
        /// Reuses the check-constraint shape that tables use, so each entry carries expression text
        /// and deferral flags.
        /// </summary>
        List<ICheckConstraint> CheckConstraints { get; set; }
        List<ObjectAcl> Privileges { get;set; }
        }
}
