/*
 * Lists every user mapping in the catalog as a deferred creator. Its schema is empty because user
 * mappings belong to servers rather than schemas.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class UserMappingsGetter
{
    public static List<DatabaseObjectCreator<IUserMapping>> GetUserMappings(PgCatalog catalog, List<string>? schemaNames = null)
    {
        //If no schemas are in the list, get all of them
        List<DatabaseObjectCreator<IUserMapping>> userMappings = new List<DatabaseObjectCreator<IUserMapping>>();
        
        foreach (var pgUserMapping in catalog.PgUserMappings)
        {
            userMappings.Add(new DatabaseObjectCreator<IUserMapping>(() => UserMappingFactory.Create(pgUserMapping.Value))
            {
                Name = pgUserMapping.Value.UseName + "@" + pgUserMapping.Value.SrvName,
                SchemaName = string.Empty
            });
        }
        
        return userMappings;
    }
}
