/*
 * Describes a text search parser that refers to five support functions, start, get-token, end,
 * lexeme-types and headline, each as its own pair of name and schema strings.
 */
namespace DatabaseObjects {
    public interface ITextSearchParser : INameable {
        string StartFunction { get; set; }
        string StartFunctionSchemaName { get; set; }
        string GetTokenFunction { get; set; }
        string GetTokenFunctionSchemaName { get; set; }
        string EndFunction { get; set; }
        string EndFunctionSchemaName { get; set; }
        string LexTypesFunction { get; set; }
        string LexTypesFunctionSchemaName { get; set; }
        string HeadLineFunction { get; set; }
        string HeadLineFunctionSchemaName { get; set; }
    }
}
