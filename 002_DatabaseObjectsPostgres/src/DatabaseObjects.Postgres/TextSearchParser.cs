/*
 * Text search parser model and factory. Each parser support function is stored as a function name
 * plus a separate schema name, so callers can qualify it later.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
  public class TextSearchParser : DatabaseObjectName, ITextSearchParser
  {
    /// <summary>
    /// Each function property here pairs with the matching SchemaName property below, and both come
    /// from the same catalog entry.
    /// </summary>
    public string StartFunction { get; set; }

    public string GetTokenFunction { get; set; }

    public string EndFunction { get; set; }

    public string LexTypesFunction { get; set; }

    public string HeadLineFunction { get; set; }

    public string StartFunctionSchemaName { get; set; }

    public string GetTokenFunctionSchemaName { get; set; }

    public string EndFunctionSchemaName { get; set; }

    public string LexTypesFunctionSchemaName { get; set; }

    public string HeadLineFunctionSchemaName { get; set; }
  }

  public static class TextSearchParserFactory
  {
    /// <summary>
    /// Only the headline function is treated as optional. A null or whitespace-only name or schema
    /// becomes an empty string, while the start, token, end and lextype values are copied unchanged
    /// and may be null.
    /// </summary>
    public static ITextSearchParser Create(PgTsParser parser)
    {
      return new TextSearchParser
      {
        Oid = parser.Oid.Value,
        Name = parser.PrsName,
        SchemaName = parser.PrsNamespace,
        StartFunction = parser.PrsStart,
        StartFunctionSchemaName = parser.PrsStartNspName,
        GetTokenFunction = parser.PrsToken,
        GetTokenFunctionSchemaName = parser.PrsTokenNspName,
        EndFunction = parser.PrsEnd,
        EndFunctionSchemaName = parser.PrsEndNspName,
        LexTypesFunction = parser.PrsLexType,
        LexTypesFunctionSchemaName = parser.PrsLexTypeNspName,
        HeadLineFunction = string.IsNullOrWhiteSpace(parser.PrsHeadLine) ? string.Empty : parser.PrsHeadLine,
        HeadLineFunctionSchemaName = string.IsNullOrWhiteSpace(parser.PrsHeadLineNspName) ? string.Empty : parser.PrsHeadLineNspName
      };
    }
  }
}
