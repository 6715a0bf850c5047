/*
 * Wraps each access method in the catalog in a deferred creator that calls the factory with the
 * row's value.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

using System.Collections.Generic;

namespace ScriptPlanning
{
    public static class AccessMethodsGetter
    {
        public static List<DatabaseObjectCreator<IAccessMethod>> GetAccessMethods(PgCatalog catalog, string? schemaName = null)
           => GetAccessMethods(catalog, string.IsNullOrWhiteSpace(schemaName) ? [] : [schemaName]);

        public static List<DatabaseObjectCreator<IAccessMethod>> GetAccessMethods(PgCatalog catalog, List<string>? schemaNames = null)
        {
            schemaNames ??= [];

            var pgAccessMethods = new List<DatabaseObjectCreator<IAccessMethod>>();
            foreach (var pgAccessMethod in catalog.PgAccessMethods)
            {
                pgAccessMethods.Add(new DatabaseObjectCreator<IAccessMethod>(() =>
                {
                    return AccessMethodFactory.Create(pgAccessMethod.Value);
                })
                {
                    // Only Name is set; access methods are not schema-scoped in PostgreSQL, so no
                    // SchemaName is given here.
                    Name = pgAccessMethod.Value.AmName,
                });
            }

            // The whole list is returned; the schema arguments do not affect it.
            return pgAccessMethods;
        }
    }
}
