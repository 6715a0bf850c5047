/*
 * Text search configuration model and factory. The factory copies the catalog row's name,
 * namespace, owner and parser identity directly into the model without normalising nulls, so
 * absent values stay null.
 */
using Catalogs.V2;

namespace DatabaseObjects.Postgres
{
  public class TextSearchConfiguration : DatabaseObjectName, ITextSearchConfiguration
  {
    public string Owner { get; set; }

    public string ParserName { get; set; }

    public string ParserSchema { get; set; }
  }

  public static class TextSearchConfigurationFactory
  {
    public static ITextSearchConfiguration Create(PgTsConfig config)
    {
      return new TextSearchConfiguration
      {
        Oid = config.Oid.Value,
        Name = config.CfgName,
        SchemaName = config.CfgNamespace,
        Owner = config.CfgOwner,
        ParserName = config.PrsName,
        ParserSchema = config.PrsNamespace
      };

    }
  }
}
