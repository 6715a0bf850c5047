/*
 * Describes a text search configuration by its parser name and schema, with an owner.
 */
namespace DatabaseObjects {
    public interface ITextSearchConfiguration : INameable {
        string Owner { get; set; }
        string ParserName { get; set; }
        string ParserSchema { get; set; }
    }
}
