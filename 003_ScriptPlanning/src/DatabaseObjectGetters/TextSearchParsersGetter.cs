/*
 * Wraps every text search parser in the catalog as a deferred creator with its name and namespace,
 * optionally narrowed to chosen schemas. A single schema string, when not blank, becomes a
 * one-item list for the same filter.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class TextSearchParsersGetter
{
    public static List<DatabaseObjectCreator<ITextSearchParser>> GetTextSearchParsers(PgCatalog catalog, string? schemaName = null)
    {
        return GetTextSearchParsers(catalog, string.IsNullOrWhiteSpace(schemaName) ? new List<string>() : new List<string> { schemaName });
    }
    
    public static List<DatabaseObjectCreator<ITextSearchParser>> GetTextSearchParsers(PgCatalog catalog, List<string>? schemaNames = null)
    {
        //If no schemas are in the list, get all of them
        schemaNames = schemaNames ?? new List<string>();
        List<DatabaseObjectCreator<ITextSearchParser>> textSearchParsers = new List<DatabaseObjectCreator<ITextSearchParser>>();
        
        foreach (var pgTsParser in catalog.PgTsParsers)
        {
            // Each delegate captures its own entry, so it builds that parser's object only when
            // called.
            textSearchParsers.Add(new DatabaseObjectCreator<ITextSearchParser>(() => TextSearchParserFactory.Create(pgTsParser.Value))
            {
                Name = pgTsParser.Value.PrsName,
                SchemaName = pgTsParser.Value.PrsNamespace
            });
        }
        
        // Null or empty schema lists return every parser unfiltered.
        return schemaNames?.Count > 0 ? textSearchParsers.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : textSearchParsers;
    }
}
