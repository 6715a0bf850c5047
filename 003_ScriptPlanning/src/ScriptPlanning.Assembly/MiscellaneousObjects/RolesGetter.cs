/*
 * Wraps every role in the catalog in a deferred creator named by the role name. The delegate gives
 * one shared factory the role row and the catalog's role memberships.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning
{
    public static class RolesGetter
    {
        public static List<DatabaseObjectCreator<IRole>> GetRoles(PgCatalog catalog, string? schemaName = null)
            => GetRoles(catalog, string.IsNullOrWhiteSpace(schemaName) ? [] : [schemaName]);

        public static List<DatabaseObjectCreator<IRole>> GetRoles(PgCatalog catalog, List<string>? schemaNames = null)
        {
            var roles = new List<DatabaseObjectCreator<IRole>>();
            var roleFactory = new RoleFactory();
            // Roles belong to no schema, so each creator gets an empty SchemaName.
            foreach (var pgRole in catalog.PgRoles)
                roles.Add(new DatabaseObjectCreator<IRole>(()
                    => roleFactory.CreateRole(pgRole.Value, catalog.PgAuthMembers))
                {
                    SchemaName = string.Empty,
                    Name = pgRole.Value.RolName,
                });

            // Every role is returned; neither overload's schema argument changes the result.
            return roles;
        }
    }
}
