/*
 * Text search template model and factory. The init and lexize functions are each stored as a name
 * and a schema.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
  public class TextSearchTemplate : DatabaseObjectName, ITextSearchTemplate
  {
    public string InitFunctionName { get; set; }

    public string InitFunctionSchema { get; set; }

    public string LexizeFunctionName { get; set; }

    public string LexizeFunctionSchema { get; set; }
  }

  public static class TextSearchTemplateFactory
  {
    /// <summary>
    /// Copies the values without null normalisation, so a template without an init function keeps
    /// null in both init properties.
    /// </summary>
    public static ITextSearchTemplate Create(PgTsTemplate template)
    {
      return new TextSearchTemplate
      {
        Name = template.TmplName,
        Oid = template.Oid.Value,
        SchemaName = template.TmplNamespace,
        InitFunctionName = template.TmplInit,
        InitFunctionSchema = template.TmplInitNspName,
        LexizeFunctionName = template.TmplLexize,
        LexizeFunctionSchema = template.TmplLexizeNspName
      };
    }
  }
}
