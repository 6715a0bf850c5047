/*
 * Wraps each foreign server in the catalog as a deferred creator named by the server. Its schema
 * is empty because PostgreSQL foreign servers are not schema-qualified.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class ForeignServersGetter
{
    public static List<DatabaseObjectCreator<IForeignServer>> GetForeignServers(PgCatalog catalog, List<string>? schemaNames = null)
    {
        //If no schemas are in the list, get all of them
        List<DatabaseObjectCreator<IForeignServer>> foreignServers = new List<DatabaseObjectCreator<IForeignServer>>();
        
        foreach (var pgServer in catalog.PgForeignServers)
        {
            // Building happens only when the delegate runs, so listing all servers does no factory
            // work.
            foreignServers.Add(new DatabaseObjectCreator<IForeignServer>(() => ForeignServerFactory.Create(pgServer.Value))
            {
                Name = pgServer.Value.SrvName,
                SchemaName = string.Empty
            });
        }
        
        return foreignServers;
    }
}
