/*
 * Builds deferred creators for the catalog's text search dictionaries, named by dictionary and
 * placed in their namespace. It keeps only requested schemas when any are given. The string
 * overload turns one schema name into that list, or turns null or blank into an empty list meaning
 * all.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class TextSearchDictionariesGetter
{
    public static List<DatabaseObjectCreator<ITextSearchDictionary>> GetTextSearchDictionaries(PgCatalog catalog, string? schemaName = null)
    {
        return GetTextSearchDictionaries(catalog, string.IsNullOrWhiteSpace(schemaName) ? new List<string>() : new List<string> { schemaName });
    }
    
    public static List<DatabaseObjectCreator<ITextSearchDictionary>> GetTextSearchDictionaries(PgCatalog catalog, List<string>? schemaNames = null)
    {
        //If no schemas are in the list, get all of them
        schemaNames = schemaNames ?? new List<string>();
        List<string> systemSchemas = new List<string>(); systemSchemas.Add("pg_catalog"); systemSchemas.Add("information_schema");
        List<DatabaseObjectCreator<ITextSearchDictionary>> textSearchDictionaries = new List<DatabaseObjectCreator<ITextSearchDictionary>>();
        
        foreach (var pgTsDictionary in catalog.PgTsDictionaries)
        {
            // Each dictionary's factory call waits until its delegate is invoked, so building the
            // list does no factory work.
            textSearchDictionaries.Add(new DatabaseObjectCreator<ITextSearchDictionary>(() => TextSearchDictionaryFactory.Create(pgTsDictionary.Value))
            {
                Name = pgTsDictionary.Value.DictName,
                SchemaName = pgTsDictionary.Value.DictNamespace
            });
        }
        
        // With ["public"], dictionaries in "pg_catalog" are dropped, because matching is exact and
        // case-sensitive.
        return schemaNames?.Count > 0 ? textSearchDictionaries.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : textSearchDictionaries;
    }
}
