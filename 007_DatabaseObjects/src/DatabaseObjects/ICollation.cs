/*
 * Describes a collation whose locale strings and owner are read-only; only the provider can be
 * set.
 */
namespace DatabaseObjects {
    public interface ICollation : INameable {
        string LcCollate { get; }
        string LcCType { get; }
        string Owner { get; }
        CollationProvider CollationProviderValue { get; set; }
    }
}
