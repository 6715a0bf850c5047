/*
 * Collects the catalog's procedures (prokind 'p') as deferred creators keyed by schema and by a
 * name that includes argument types. Rows are first narrowed to the requested schemas. Rows in
 * system schemas, rows with a pg_ name prefix, and rows that appear as a dependent object in
 * PgDepends are then dropped. Argument type names are resolved now, while the full object is built
 * only when a creator runs its delegate.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning
{
    public static class ProceduresGetter
    {
        public static List<DatabaseObjectCreator<IFunction>> GetProcedures(PgCatalog catalog, string? schemaName = null)
            => GetProcedures(catalog, string.IsNullOrWhiteSpace(schemaName) ? [] : [schemaName]);

        public static List<DatabaseObjectCreator<IFunction>> GetProcedures(PgCatalog catalog, List<string>? schemaNames = null)
        {
            schemaNames ??= [];

            var functions = new List<DatabaseObjectCreator<IFunction>>();
            // System schemas are those whose names start with pg_, plus information_schema; their
            // oids are gathered once for the filter below.
            var systemNamespaces = catalog.PgNamespaces
                .Where(n => n.Value.NspName.StartsWith("pg_") || n.Value.NspName.Equals("information_schema"))
                .Select(n => n.Value.Oid)
                .ToList();
            var functionFactory = new FunctionFactory();
            var allowedPgFunctions = schemaNames.Count > 0
                ? catalog.PgProcs
                    .Where(p => schemaNames.Contains(catalog.PgNamespaces[p.Value.ProNamespace].NspName))
                : catalog.PgProcs;
            foreach (var pgFunction in allowedPgFunctions.Where(p =>
                p.Value.ProKind == 'p' &&
                !systemNamespaces.Contains(p.Value.ProNamespace) &&
                !p.Value.ProName.StartsWith("pg_") &&
                !catalog.PgDepends.Any(d => d.ObjId == p.Key)))
            {
                // ProArgTypes holds space-separated type oids; each is parsed with uint.Parse and
                // mapped through PgTypes to a common type name. For example, a procedure p with
                // two arguments whose types map to x and y is named "p x,y", and one with no
                // arguments is named "p " with a trailing space.
                var parameterTypes =
                    !string.IsNullOrWhiteSpace(pgFunction.Value.ProArgTypes)
                        ? pgFunction.Value.ProArgTypes?.Split(" ").Select(oid => DataType
                                .GetDataTypeCommonName(catalog.PgTypes[new Oid(uint.Parse(oid))].TypName))
                        : [];
                functions.Add(new DatabaseObjectCreator<IFunction>(() =>
                    {
                        var function = functionFactory.CreateFunction(catalog, pgFunction.Value);
                        return function;
                    })
                {
                    SchemaName = catalog.PgNamespaces[pgFunction.Value.ProNamespace].NspName,
                    Name = $"{pgFunction.Value.ProName} {string.Join(',', parameterTypes)}"
                });
            }
            return functions;
        }
    }
}
