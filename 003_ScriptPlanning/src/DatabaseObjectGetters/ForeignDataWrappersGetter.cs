/*
 * Lists every foreign-data wrapper in the catalog as a deferred creator named by the wrapper. Its
 * schema is empty because wrappers are database-wide rather than schema objects.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class ForeignDataWrappersGetter
{
    public static List<DatabaseObjectCreator<IForeignDataWrapper>> GetForeignDataWrappers(PgCatalog catalog, List<string>? schemaNames = null)
    {
        //If no schemas are in the list, get all of them
        List<DatabaseObjectCreator<IForeignDataWrapper>> foreignDataWrappers = new List<DatabaseObjectCreator<IForeignDataWrapper>>();
        
        foreach (var pgForeignDataWrapper in catalog.PgForeignDataWrappers)
        {
            // Each delegate captures its own catalog entry and hands that entry's value to the
            // factory when invoked.
            foreignDataWrappers.Add(new DatabaseObjectCreator<IForeignDataWrapper>(() => ForeignDataWrapperFactory.Create(pgForeignDataWrapper.Value))
            {
                Name = pgForeignDataWrapper.Value.FdwName,
                SchemaName = string.Empty
            });
        }
        
        return foreignDataWrappers;
    }
}
