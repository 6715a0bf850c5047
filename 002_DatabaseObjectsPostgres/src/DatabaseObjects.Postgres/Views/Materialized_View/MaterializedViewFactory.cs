/*
 * Builds a MaterializedView from a pg_class row, resolving schema and owner names through the
 * catalog. Query and RawQuery both start as the stored view definition, or empty when there is
 * none, and WithData mirrors whether the relation is populated.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public class MaterializedViewFactory
    {
        public IMaterializedView Create(PgCatalog catalog, PgClass pgClass)
        {
            return new MaterializedView
            {
                Oid = pgClass.Oid.Value,
                Name = pgClass.RelName,
                SchemaName = catalog.PgNamespaces[pgClass.RelNamespace].NspName,
                Query = pgClass.ViewDefinition ?? string.Empty,
                RawQuery = pgClass.ViewDefinition ?? string.Empty,
                WithData = pgClass.RelIsPopulated,
                Owner = catalog.PgRoles[pgClass.RelOwner].RolName,
                Comment = pgClass.Comment
            };
        }
    }
}
