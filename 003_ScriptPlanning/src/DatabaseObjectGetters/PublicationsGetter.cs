/*
 * Wraps every publication in the catalog as a deferred creator named by the publication. Its
 * schema is empty because publications are database-wide.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class PublicationsGetter
{
    public static List<DatabaseObjectCreator<IPublication>> GetPublications(PgCatalog catalog, List<string>? schemaNames = null)
    {
        //If no schemas are in the list, get all of them
        List<DatabaseObjectCreator<IPublication>> publications = new List<DatabaseObjectCreator<IPublication>>();
        
        foreach (var pgPublication in catalog.PgPublications)
        {
            // Besides the publication, the factory gets the catalog's PgPublicationRel collection,
            // read from the captured catalog at invocation time.
            publications.Add(new DatabaseObjectCreator<IPublication>(() => PublicationFactory.Create(pgPublication.Value, catalog.PgPublicationRel))
            {
                Name = pgPublication.Value.PubName,
                SchemaName = string.Empty
            });
        }
        
        return publications;
    }
}
