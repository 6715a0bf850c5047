/*
 * Describes a range type by its subtype, collation, operator class, and canonical and difference
 * function names.
 */
namespace DatabaseObjects {
    public interface IRange : INameable {
        string SubType { get; set; }
        string Collation { get; set; }
        string SubOpc { get; set; }
        string Canonical { get; set; }
        string SubDiff { get; set; }
    }
}
