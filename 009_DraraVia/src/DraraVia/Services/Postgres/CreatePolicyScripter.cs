/*
 * Produces the creation script text for one row-level policy, together with the policy's roles
 * from the catalog.
 */
using Catalogs;
using Catalogs.V2;
using DatabaseObjects.Postgres;
using Scripting.Formatting;
using Scripting.Statements.Create.Table;
using DraraVia.Controllers;

namespace DraraVia.Services.Postgres;

public class CreatePolicyScripter : ICreatePolicyScripter, IObjectScripter
{
    public string GetScript(PgCatalog pgCatalog, uint policyId)
    {
        var policy = FindPolicy(pgCatalog, policyId);

        var createPolicyStatement = new CreatePolicyStatement();
        var parseTreeNode = createPolicyStatement.Build(PolicyFactory.Create(policy, pgCatalog.PgPolicyRoles));
        var scriptFormatter = new ScriptFormatter(FormatterFactory.CreatePolicyFormatter);
        return scriptFormatter.Format(parseTreeNode).ScriptText();
    }

    /// <summary>
    /// Policies are not looked up by OID. The id is a hash of "schema.table.policy", so a policy p
    /// on table orders in schema public matches HashName("public.orders.p"). Every policy in the
    /// catalog is scanned in turn, and a plain Exception is thrown if none matches.
    /// </summary>
    private Catalogs.V2.PgPolicy FindPolicy(PgCatalog pgCatalog, uint policyId)
    {
        foreach (var pair in pgCatalog.PgPolicies)
        {
            foreach (var policy in pair.Value)
            {
                var pgClass = pgCatalog.PgClasses[policy.PolRelId];
                var pgNamespace = pgCatalog.PgNamespaces[pgClass.RelNamespace];
                if (Utils.NameUtils.HashName($"{pgNamespace.NspName}.{pgClass.RelName}.{policy.PolName}") == policyId)
                    return policy;
            }
        }
        throw new Exception();
    }
}
