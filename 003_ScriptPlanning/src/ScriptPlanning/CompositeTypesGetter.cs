/*
 * Turns the composite types held in a PostgreSQL catalog into lazy creators, optionally limited to
 * given schemas. The string overload wraps a non-blank schema name in a one-item list and hands
 * off to the list overload. That overload names every creator up front and builds the real type
 * only when the creator's delegate runs.
 */
using DatabaseObjects.Postgres;

namespace ScriptPlanning
{
    public static class CompositeTypesGetter
    {
        public static List<Comparison.Comparers.DatabaseObjectCreator<DatabaseObjects.ICompositeType>> GetTypes(Catalogs.PgCatalog catalog,
                                                                                                                    string schemaName = null)
        {
            return GetTypes(catalog, !string.IsNullOrWhiteSpace(schemaName) ? new List<string>() { schemaName } : new List<string>());
        }

        public static List<Comparison.Comparers.DatabaseObjectCreator<DatabaseObjects.ICompositeType>> GetTypes(Catalogs.PgCatalog catalog,
                                                                                                                    List<string> schemaNames = null)
        {
            schemaNames = schemaNames ?? new List<string>();
            var types = new List<Comparison.Comparers.DatabaseObjectCreator<DatabaseObjects.ICompositeType>>();
            var typeMaker = new CompositeTypeMaker();
            foreach (var pgType in catalog.PgClassCompositeTypes)
            {
                // Only the name and schema are read now. The shared CompositeTypeMaker and the
                // catalog's attribute table are used later, when the creator is invoked.
                types.Add(
                            new Comparison.Comparers.DatabaseObjectCreator<DatabaseObjects.ICompositeType>(() => typeMaker.CreateCompositeType(pgType.Value, catalog.PgCompositeTypeAttributes))
                            {
                                Name = pgType.Value.TypName,
                                SchemaName = pgType.Value.TypNamespace
                            }
                        );
            }

            // A null or empty list returns every type. Otherwise matching is an exact,
            // case-sensitive Contains on the schema name.
            return schemaNames?.Count > 0 ? types.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : types;
        }

    }
}
