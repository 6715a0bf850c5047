/*
 * Defines a column of a relation: type name and schema, array and size details, nullability,
 * default, position, statistics, storage, identity and generation flags, per-column options and
 * privileges.
 */
namespace DatabaseObjects {
    public interface IColumn : INameable, IPrivileageable {
        string Collation { get; set; }
        string DataType { get; set; }
        string DataTypeSchema { get; set; }
        /// <summary>
        /// IsArray and NumDimensions record array types apart from the DataType name.
        /// </summary>
        bool IsArray { get; set; }
        int MaxLength { get; set; }
        int Precision { get; set; }
        int Scale { get; set; }
        int NumDimensions { get; set; }
        bool AllowsNull { get; set; }
        string Default { get; set; }
        bool IsScriptable { get; set; }
        int Position { get; set; }
        int Statistics { get; set; }
        StorageType Storage { get; set; }
        /// <summary>
        /// None is the zero value of IdentityColType, so an unset value means the column is not an
        /// identity column.
        /// </summary>
        IdentityColType IdentityCol { get; set; }
        bool IsPrimaryKey { get; set; }
        List<IAttributeOption> AttributeOptions { get; set; }
        /// <summary>
        /// HasPrecision and HasLength are kept as flags next to the plain int Precision and
        /// MaxLength values.
        /// </summary>
        bool HasPrecision { get; set; }
        bool HasLength { get; set; }
        bool IsSerial { get; set; }
        bool Collatable { get; set; }
        bool StorageIsDefaultForType { get; set; }
        bool IsGenerated { get; set; }
    }
}
