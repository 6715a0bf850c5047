/*
 * Produces a deferred creator for every enum type in the catalog, named by its type name and
 * namespace. The delegate hands the type row and the catalog's whole enum label collection to the
 * maker. The list is filtered by exact schema match only when at least one schema is given.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning
{
    public static class EnumsGetter
    {
        /// <summary>
        /// Whitespace-only input counts as no schema, so every enum is returned.
        /// </summary>
        public static List<DatabaseObjectCreator<IEnum>> GetEnums(PgCatalog catalog, string? schemaName = null)
            => GetEnums(catalog, string.IsNullOrWhiteSpace(schemaName) ? [] : [schemaName]);

        public static List<DatabaseObjectCreator<IEnum>> GetEnums(PgCatalog catalog, List<string>? schemaNames = null)
        {
            var enums = new List<DatabaseObjectCreator<IEnum>>();
            foreach (var pgEnumType in catalog.PgEnumTypes)
            {
                enums.Add(new DatabaseObjectCreator<IEnum>(() =>
                {
                    return EnumMaker.Create(pgEnumType.Value, catalog.PgEnumLabels);
                })
                {
                    Name = pgEnumType.Value.TypName,
                    SchemaName = pgEnumType.Value.TypNamespace,
                });
            }

            return schemaNames?.Count > 0 ? enums.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : enums;
        }
    }
}
