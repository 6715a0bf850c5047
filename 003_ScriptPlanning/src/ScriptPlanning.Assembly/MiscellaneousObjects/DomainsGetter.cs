/*
 * Wraps each domain in the catalog in a deferred creator labelled with its type namespace and
 * name, then keeps only those in the requested schemas when any are given. The delegate passes the
 * domain row and the catalog's whole domain check constraint collection to the maker.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning
{
    public static class DomainsGetter
    {
        public static List<DatabaseObjectCreator<IDomain>> GetDomains(PgCatalog catalog, string? schemaName = null)
            => GetDomains(catalog, string.IsNullOrWhiteSpace(schemaName) ? [] : [schemaName]);

        public static List<DatabaseObjectCreator<IDomain>> GetDomains(PgCatalog catalog, List<string>? schemaNames = null)
        {
            // Null becomes an empty list, so the count test below treats it as no filter.
            schemaNames ??= [];

            var domains = new List<DatabaseObjectCreator<IDomain>>();
            foreach (var pgDomain in catalog.PgDomains)
            {
                domains.Add(new DatabaseObjectCreator<IDomain>(() =>
                {
                    return DomainMaker.CreateDomain(pgDomain.Value, catalog.PgDomainCheckConstraints);
                })
                {
                    SchemaName = pgDomain.Value.TypNamespace,
                    Name = pgDomain.Value.TypName
                });
            }

            return schemaNames?.Count > 0 ? domains.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : domains;
        }
    }
}
