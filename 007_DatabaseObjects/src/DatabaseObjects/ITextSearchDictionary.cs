/*
 * Describes a text search dictionary built from a named template and schema, with init options
 * text and an owner.
 */
namespace DatabaseObjects {
    public interface ITextSearchDictionary : INameable {
        string Owner { get; set; }
        string TemplateName { get; set; }
        string TemplateSchema { get; set; }
        string InitOptions { get; set; }
    }
}
