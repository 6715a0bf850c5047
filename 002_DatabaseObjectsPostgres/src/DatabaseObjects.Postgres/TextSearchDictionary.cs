/*
 * Text search dictionary model and factory. The factory maps a catalog row to the model, keeping
 * the template's name and schema as separate properties.
 */
using Catalogs.V2;

namespace DatabaseObjects.Postgres
{
  public class TextSearchDictionary : DatabaseObjectName, ITextSearchDictionary
  {
    public string Owner { get; set; }

    public string TemplateName { get; set; }

    public string TemplateSchema { get; set; }

    public string InitOptions { get; set; }
  }

  public static class TextSearchDictionaryFactory
  {
    /// <summary>
    /// Only InitOptions is normalised, from null to an empty string; every other field is copied as
    /// is and may be null.
    /// </summary>
    public static ITextSearchDictionary Create(PgTsDict dictionary)
    {
      return new TextSearchDictionary
      {
        Oid = dictionary.Oid.Value,
        Name = dictionary.DictName,
        SchemaName = dictionary.DictNamespace,
        Owner = dictionary.DictOwner,
        TemplateName = dictionary.DictTemplate,
        TemplateSchema = dictionary.DictTemplateNamespace,
        InitOptions = dictionary.DictInitOption ?? string.Empty
      };
    }
  }
}
