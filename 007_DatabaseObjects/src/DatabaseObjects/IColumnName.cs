/*
 * Describes a key entry that is either a column name or an expression, with operator class and
 * ordering flags.
 */
namespace DatabaseObjects {
    public interface IColumnName : INameable {
        bool IsExpression { get; set; }
        string Expression { get; set; }
        string OperatorClassName { get; set; }
        bool IsDescending { get; set; }
        bool NullsFirst { get; set; }
    }
}
