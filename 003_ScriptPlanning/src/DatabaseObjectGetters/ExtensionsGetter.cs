/*
 * Collects catalog extensions as deferred creators with name and schema, optionally keeping only
 * requested schemas. The string overload wraps one schema name in a list and treats null or blank
 * as all.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class ExtensionsGetter
{
    public static List<DatabaseObjectCreator<IExtension>> GetExtensions(PgCatalog catalog, string? schemaName = null)
    {
        return GetExtensions(catalog, string.IsNullOrWhiteSpace(schemaName) ? new List<string>() : new List<string> { schemaName });
    }
    
    public static List<DatabaseObjectCreator<IExtension>> GetExtensions(PgCatalog catalog, List<string>? schemaNames = null)
    {
        //If no schemas are in the list, get all of them
        List<DatabaseObjectCreator<IExtension>> extensions = new List<DatabaseObjectCreator<IExtension>>();
        
        foreach (var pgExtension in catalog.PgExtensions)
        {
            // The factory runs only when the creator's delegate is invoked, not while this list is
            // built.
            extensions.Add(new DatabaseObjectCreator<IExtension>(() => ExtensionFactory.Create(pgExtension.Value))
            {
                Name = pgExtension.Value.ExtName,
                SchemaName = pgExtension.Value.SchemaName
            });
        }
        
        // A null list makes Count null, and null > 0 is false, so all extensions come back.
        return schemaNames?.Count > 0 ? extensions.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : extensions;
    }
}
