/*
 * Produces a deferred creator for each operator family in the catalog, named by family and placed
 * in its namespace. It filters to requested schemas when any are given. The string overload maps
 * null or blank to no filter.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class OperatorFamiliesGetter
{
    public static List<DatabaseObjectCreator<IOperatorFamily>> GetOperatorFamilies(PgCatalog catalog, string? schemaName = null) 
        => GetOperatorFamilies(catalog, string.IsNullOrWhiteSpace(schemaName) ? new List<string> { } : new List<string> { schemaName });
    
    public static List<DatabaseObjectCreator<IOperatorFamily>> GetOperatorFamilies(PgCatalog catalog, List<string>? schemaNames = null)
    {
        //If no schemas are in the list, get all of them
        schemaNames = schemaNames ?? new List<string>();
        List<DatabaseObjectCreator<IOperatorFamily>> operatorFamilies = new List<DatabaseObjectCreator<IOperatorFamily>>();
        
        foreach (var pgOpFamily in catalog.PgOpFamilies)
        {
            // Family names can repeat across access methods within one schema, so Name alone may
            // not be unique.
            operatorFamilies.Add(new DatabaseObjectCreator<IOperatorFamily>(() => OperatorFamilyFactory.Create(pgOpFamily.Value))
            {
                Name = pgOpFamily.Value.OpfName,
                SchemaName = pgOpFamily.Value.OpfNamespace
            });
        }
        
        // An empty or null list keeps every family.
        return schemaNames?.Count > 0 ? operatorFamilies.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : operatorFamilies;
    }
}
