/*
 * Describes a text search template by its init and lexize function names, each with its own
 * schema.
 */
namespace DatabaseObjects {
    public interface ITextSearchTemplate : INameable {
        string InitFunctionName { get; set; }
        string InitFunctionSchema { get; set; }
        string LexizeFunctionName { get; set; }
        string LexizeFunctionSchema { get; set; }
    }
}
