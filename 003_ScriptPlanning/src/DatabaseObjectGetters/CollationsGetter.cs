/*
 * Wraps each collation in the catalog as a deferred creator keyed by name and schema, then can
 * narrow the list to chosen schemas. The single-schema overload turns its string into the list
 * form that the main method filters on.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class CollationsGetter
{
    /// <summary>
    /// Null, empty or whitespace-only schema names become an empty list, which means no filtering.
    /// </summary>
    public static List<DatabaseObjectCreator<ICollation>> GetCollations(PgCatalog catalog, string? schemaName = null) 
        => GetCollations(catalog, string.IsNullOrWhiteSpace(schemaName) ? new List<string> { } : new List<string> { schemaName });
    
    public static List<DatabaseObjectCreator<ICollation>> GetCollations(PgCatalog catalog, List<string>? schemaNames = null)
    {
        //If no schemas are in the list, get all of them
        schemaNames = schemaNames ?? new List<string>();
        List<DatabaseObjectCreator<ICollation>> collations = new List<DatabaseObjectCreator<ICollation>>();
        
        foreach (var pgCollation in catalog.PgCollations)
        {
            collations.Add(new DatabaseObjectCreator<ICollation>(() => CollationFactory.Create(pgCollation.Value))
            {
                Name = pgCollation.Value.CollName,
                SchemaName = pgCollation.Value.SchemaName
            });
        }
        
        // Matching is exact and case-sensitive: with ["public"], a collation in "pg_catalog" is
        // dropped.
        return schemaNames?.Count > 0 ? collations.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : collations;
    }
}
