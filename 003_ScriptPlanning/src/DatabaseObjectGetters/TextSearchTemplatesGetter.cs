/*
 * Collects the catalog's text search templates as deferred creators carrying name and namespace.
 * It filters them to requested schemas when any are listed. The string overload supplies that list
 * from one name, or no filter if the name is blank.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class TextSearchTemplatesGetter
{
    public static List<DatabaseObjectCreator<ITextSearchTemplate>> GetTextSearchTemplates(PgCatalog catalog, string? schemaName = null)
    {
        return GetTextSearchTemplates(catalog, string.IsNullOrWhiteSpace(schemaName) ? new List<string>() : new List<string> { schemaName });
    }
    
    public static List<DatabaseObjectCreator<ITextSearchTemplate>> GetTextSearchTemplates(PgCatalog catalog, List<string>? schemaNames = null)
    {
        //If no schemas are in the list, get all of them
        schemaNames = schemaNames ?? new List<string>();
        List<DatabaseObjectCreator<ITextSearchTemplate>> textSearchTemplates = new List<DatabaseObjectCreator<ITextSearchTemplate>>();
        
        foreach (var pgTsTemplate in catalog.PgTsTemplates)
        {
            // The factory gets only the template entry's value, and it runs when the delegate is
            // invoked, not during listing.
            textSearchTemplates.Add(new DatabaseObjectCreator<ITextSearchTemplate>(() => TextSearchTemplateFactory.Create(pgTsTemplate.Value))
            {
                Name = pgTsTemplate.Value.TmplName,
                SchemaName = pgTsTemplate.Value.TmplNamespace
            });
        }
        
        // Matching against TmplNamespace is exact, so "Public" does not match "public".
        return schemaNames?.Count > 0 ? textSearchTemplates.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : textSearchTemplates;
    }
}
