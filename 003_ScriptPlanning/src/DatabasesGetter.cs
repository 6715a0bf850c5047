/*
 * Maps every database entry in the catalog to a creator holding a factory that builds a Database
 * from that entry, named by its DatName.
 */
using System.Collections.Generic;
using System.Linq;
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class DatabasesGetter
{
    public static List<DatabaseObjectCreator<IDatabase>> GetDatabases(PgCatalog catalog, List<string>? schemaNames = null)
    {
        // Databases are not schema-scoped, so SchemaName stays empty.
        return catalog.PgDatabases.Select(d => new DatabaseObjectCreator<IDatabase>(() => new Database(d.Value))
        {
            SchemaName = string.Empty,
            Name = d.Value.DatName
        }).ToList();
    }
}
