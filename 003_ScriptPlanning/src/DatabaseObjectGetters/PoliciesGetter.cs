/*
 * Flattens the catalog's grouped policies into one list of deferred creators, naming each by table
 * and policy, and can keep only chosen schemas. Each creator's factory call also receives the
 * catalog's policy roles.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class PoliciesGetter
{
    public static List<DatabaseObjectCreator<IPolicy>> GetPolicies(PgCatalog catalog, string? schemaName = null)
    {
        return GetPolicies(catalog, string.IsNullOrWhiteSpace(schemaName) ? new List<string>() : new List<string> { schemaName });
    }
    
    public static List<DatabaseObjectCreator<IPolicy>> GetPolicies(PgCatalog catalog, List<string>? schemaNames = null)
    {
        //If no schemas are in the list, get all of them
        schemaNames = schemaNames ?? new List<string>();
        List<DatabaseObjectCreator<IPolicy>> policies = new List<DatabaseObjectCreator<IPolicy>>();
        
        // PgPolicies holds a collection under each key, and SelectMany walks them all as one
        // sequence.
        foreach (var pgPolicy in catalog.PgPolicies.SelectMany(p => p.Value))
        {
            policies.Add(new DatabaseObjectCreator<IPolicy>(() => PolicyFactory.Create(pgPolicy, catalog.PgPolicyRoles))
            {
                Name = pgPolicy.policyTable + "." + pgPolicy.PolName,
                SchemaName = pgPolicy.policyNamespace
            });
        }
        
        return schemaNames?.Count > 0 ? policies.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : policies;
    }
}
