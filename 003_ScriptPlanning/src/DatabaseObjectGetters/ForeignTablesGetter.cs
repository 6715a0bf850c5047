/*
 * Builds deferred creators for the catalog's foreign tables and can restrict them to chosen
 * schemas. Unlike most object kinds, the factory also needs the catalog's inheritance, column and
 * check constraint collections. Each delegate reads these from the catalog when it finally runs.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class ForeignTablesGetter
{
    public static List<DatabaseObjectCreator<IForeignTable>> GetForeignTables(PgCatalog catalog, string? schemaName = null)
    {
        return GetForeignTables(catalog, string.IsNullOrWhiteSpace(schemaName) ? new List<string>() : new List<string> { schemaName });
    }
    
    public static List<DatabaseObjectCreator<IForeignTable>> GetForeignTables(PgCatalog catalog, List<string>? schemaNames = null)
    {
        //If no schemas are in the list, get all of them
        schemaNames = schemaNames ?? new List<string>();
        List<DatabaseObjectCreator<IForeignTable>> foreignTables = new List<DatabaseObjectCreator<IForeignTable>>();
        
        foreach (var pgForeignTable in catalog.PgForeignTables)
        {
            // The catalog variable is captured rather than its collections, so the delegate reads
            // them as they are at invocation time.
            foreignTables.Add(new DatabaseObjectCreator<IForeignTable>(() => ForeignTableFactory.Create(pgForeignTable, catalog.PgForeignTableInheritances, catalog.PgOrdinaryForeignTableAttributes, catalog.PgCheckConstraints))
            {
                Name = pgForeignTable.RelName,
                SchemaName = pgForeignTable.RelNamespace
            });
        }
        
        // Schema matching uses RelNamespace: with ["ext"], only tables in schema "ext" remain.
        return schemaNames?.Count > 0 ? foreignTables.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : foreignTables;
    }
}
