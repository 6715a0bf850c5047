/*
 * Turns each tablespace in the catalog into a deferred creator named by the tablespace. Its schema
 * is empty because tablespaces exist cluster-wide.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class TablespacesGetter
{
    public static List<DatabaseObjectCreator<ITableSpace>> GetTablespaces(PgCatalog catalog, List<string>? schemaNames = null)
    {
        //If no schemas are in the list, get all of them
        List<DatabaseObjectCreator<ITableSpace>> tablespaces = new List<DatabaseObjectCreator<ITableSpace>>();
        
        foreach (var pgTablespace in catalog.PgTablespaces)
        {
            // The delegate captures its own foreach entry, so each one builds its own tablespace
            // later.
            tablespaces.Add(new DatabaseObjectCreator<ITableSpace>(() => TableSpaceFactory.Create(pgTablespace.Value))
            {
                Name = pgTablespace.Value.SpcName,
                SchemaName = string.Empty
            });
        }
        
        return tablespaces;
    }
}
