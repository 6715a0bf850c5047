/*
 * Turns every cast in the catalog into a deferred creator labelled "(source AS target)". Planning
 * code can name and order casts before the factory builds any of them.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class CastsGetter
{
    public static List<DatabaseObjectCreator<ICast>> GetCasts(PgCatalog catalog)
        => GetCasts(catalog, new List<string> { });
    
    public static List<DatabaseObjectCreator<ICast>> GetCasts(PgCatalog catalog, List<string>? schemaNames = null)
    {
        //If no schemas are in the list, get all of them
        List<DatabaseObjectCreator<ICast>> casts = new List<DatabaseObjectCreator<ICast>>();
        
        foreach (var pgCast in catalog.PgCasts)
        {
            // Each lambda captures its own foreach entry, so it builds that cast. For a cast from
            // int4 to text the label is "(int4 AS text)".
            casts.Add(new DatabaseObjectCreator<ICast>(() => CastFactory.Create(pgCast.Value))
            {
                Name = $"({pgCast.Value.SourceTypeName} AS {pgCast.Value.TargetTypeName})"
            });
        }
        
        return casts;
    }
}
