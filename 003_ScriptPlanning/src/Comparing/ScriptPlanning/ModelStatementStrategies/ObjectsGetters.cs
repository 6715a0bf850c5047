/*
 * Builds lists of DatabaseObjectCreator entries for tables, views, functions, indexes, schemas and
 * configuration settings from a PgCatalog snapshot. Each entry gets its schema name and object
 * name right away, plus a lambda that calls the matching maker or factory with catalog data, so
 * the full model object is built only when that delegate runs. The string overloads treat a blank
 * schema name as no filter and wrap any other name in a one-item list. A non-empty schema list
 * keeps only entries whose SchemaName matches one of its items; an empty or null list keeps all.
 */
using System.Collections.Generic;
using System.Linq;
using Catalogs;
using Catalogs.V2;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class TablesGetter
{
    public static List<DatabaseObjectCreator<ITable>> GetTables(PgCatalog catalog, string schemaName = null)
        => GetTables(catalog,
                     string.IsNullOrWhiteSpace(schemaName)
                         ? []
                         : [schemaName]);

    /// <summary>
    /// One TableMaker is shared by every table lambda, and each lambda captures its own
    /// pgClassOrdinaryTable, because a foreach variable is fresh on each iteration.
    /// </summary>
    public static List<DatabaseObjectCreator<ITable>> GetTables(PgCatalog catalog, List<string> schemaNames = null)
    {
        schemaNames ??= [];

        var tableDescriptors = new List<DatabaseObjectCreator<ITable>>();
        var tableMaker = new TableMaker();
        foreach (var pair in catalog.PgClassOrdinaryTables)
        {
            var pgClassOrdinaryTable = pair.Value;
            tableDescriptors.Add
            (
             new DatabaseObjectCreator<ITable>
             (
              () => tableMaker.CreateTable
              (
               catalog.PgInheritances,
               catalog.PgOrdinaryTableAttributes,
               catalog.PgCheckConstraints,
               catalog.PgUniqueConstraints,
               catalog.PgFkConstraints,
               catalog.PgFkReferencedColumns,
               catalog.PgTablePartitions,
               pgClassOrdinaryTable
              )
             )
             {
                 SchemaName = pgClassOrdinaryTable.RelNamespace,
                 Name = pgClassOrdinaryTable.RelName
             }
            );
        }

        // Filtering runs after all descriptors are built and uses an exact, case-sensitive match,
        // so schemaNames ["sales"] keeps a table in sales but drops tables in Sales or public.
        return schemaNames?.Count > 0 ? tableDescriptors.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : tableDescriptors;
    }
}

public static class ViewsGetter
{
    public static List<DatabaseObjectCreator<IView>> GetViews(PgCatalog catalog, string schemaName = null)
        => GetViews(catalog,
                    string.IsNullOrWhiteSpace(schemaName)
                        ? []
                        : [schemaName]);

    public static List<DatabaseObjectCreator<IView>> GetViews(PgCatalog catalog, List<string> schemaNames = null)
    {
        schemaNames ??= [];

        var viewDescriptors = new List<DatabaseObjectCreator<IView>>();
        // Views follow the table pattern: one shared ViewMaker, with each lambda passing the
        // view's class entry, the catalog's view dependencies and its view attributes.
        var viewMaker = new ViewMaker();
        foreach (var pair in catalog.PgClassViews)
        {
            var pgClassOrdinaryTable = pair.Value;
            viewDescriptors.Add
            (
             new DatabaseObjectCreator<IView>(() => viewMaker.CreateView
                                               (
                                                pgClassOrdinaryTable,
                                                catalog.ViewDependencies,
                                                catalog.PgViewAttributes
                                               )
                                             )
             {
                 SchemaName = pgClassOrdinaryTable.RelNamespace,
                 Name = pgClassOrdinaryTable.RelName
             }
            );
        }

        return schemaNames?.Count > 0 ? viewDescriptors.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : viewDescriptors;
    }
}

public static class FunctionsGetter
{
    public static List<DatabaseObjectCreator<IFunction>> GetFunctions(PgCatalog catalog, string schemaName = null)
        => GetFunctions(catalog,
                        string.IsNullOrWhiteSpace(schemaName)
                            ? []
                            : [schemaName]);

    /// <summary>
    /// Unlike the other list overloads, this one does not replace a null schemaNames, so the
    /// null-conditional Count check at the end is what lets null mean no filter.
    /// </summary>
    public static List<DatabaseObjectCreator<IFunction>>
        GetFunctions(PgCatalog catalog, List<string> schemaNames = null)
    {
        var functionDescriptors = new List<DatabaseObjectCreator<IFunction>>();
        var functionMaker = new FunctionMaker();
        foreach (var pgFunction in catalog.PgFunctions)
        {
            // ProArgTypes is a space-separated list of type OIDs; each one is parsed as a uint,
            // looked up in PgFunctionArgumentTypes and mapped to a common type name, and a token
            // that is not a valid uint makes uint.Parse throw.
            var argumentTypes = string.IsNullOrWhiteSpace(pgFunction.Value.ProArgTypes)
                ? Enumerable.Empty<string>()
                : pgFunction
                 .Value
                 .ProArgTypes.Split(" ")
                 .Select
                    (oid =>
                         DataType.GetDataTypeCommonName
                         (
                          catalog
                              .PgFunctionArgumentTypes[new
                                                           Oid(uint.Parse(oid))]
                              .TypName
                         )
                    );

            functionDescriptors.Add
            (
             new DatabaseObjectCreator<IFunction>(() => functionMaker.CreateFunction
                                                  (
                                                   pgFunction.Value,
                                                   catalog.PgFunctionArgumentTypes
                                                  )
                                                 )
             {
                 SchemaName = pgFunction.Value.ProNamespace,
                 Name = $"{pgFunction.Value.ProName} {string.Join(',', argumentTypes)}"
             }
            );
        }

        return schemaNames?.Count > 0 ? functionDescriptors.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : functionDescriptors;
    }
}

public static class IndexesGetter
{
    public static List<DatabaseObjectCreator<IIndex>> GetIndexes(PgCatalog catalog, string schemaName = null)
        => GetIndexes(catalog,
                      string.IsNullOrWhiteSpace(schemaName)
                          ? []
                          : [schemaName]);

    public static List<DatabaseObjectCreator<IIndex>> GetIndexes(PgCatalog catalog, List<string> schemaNames = null)
    {
        schemaNames ??= [];

        var indexes = new List<DatabaseObjectCreator<IIndex>>();
        foreach (var pair in catalog.PgClassIndexes)
        {
            var indexEntry = pair.Value;

            // The exclusion definition is found eagerly, outside the lambda, by a linear scan for
            // the first constraint of type "x" whose ConIndId equals this index's Oid; it stays
            // null if nothing matches or the index is not an exclusion index.
            string exclusionDefinition = null;
            if (indexEntry.IndIsExclusion)
            {
                foreach (var c in catalog.PgConstraints.Values)
                {
                    if (c.ConType == "x" && c.ConIndId == indexEntry.Oid)
                    {
                        exclusionDefinition = c.ConSrc;
                        break;
                    }
                }
            }

            // IndexMaker is called statically, so here no maker instance is shared between
            // lambdas.
            indexes.Add(new DatabaseObjectCreator<IIndex>
                        (
                         () => IndexMaker.CreateIndex(
                                                      indexEntry,
                                                      catalog.PgClassIndexAttributes,
                                                      catalog.PgOpClasses,
                                                      exclusionDefinition
                                                     )
                        )
                        {
                            Name = indexEntry.IndexName,
                            SchemaName = indexEntry.SchemaName
                        });
        }

        return schemaNames?.Count > 0 ? indexes.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : indexes;
    }

}

public static class SettingsGetter
{
    /// <summary>
    /// Settings ignore schemas: the result is always exactly one creator that turns all PgSettings
    /// values into one object under a fixed name and an empty SchemaName.
    /// </summary>
    public static List<DatabaseObjectCreator<IConfigurationParameters>> GetSettings(PgCatalog catalog)
        => [
            new DatabaseObjectCreator<IConfigurationParameters>
            (() => SettingFactory.CreateSetting(catalog.PgSettings.Values))
            {
                Name = "Configuration Parameters",
                SchemaName = string.Empty
            }
        ];
}

public static class SchemasGetter
{
    public static List<DatabaseObjectCreator<ISchema>> GetSchemas(PgCatalog catalog, string schemaName = null)
        => GetSchemas(catalog,
                      string.IsNullOrWhiteSpace(schemaName)
                          ? []
                          : [schemaName]);

    public static List<DatabaseObjectCreator<ISchema>> GetSchemas(PgCatalog catalog, List<string> schemaNames = null)
    {
        schemaNames ??= [];

        var schemaDescriptors = new List<DatabaseObjectCreator<ISchema>>();
        var schemaFactory = new SchemaFactory();
        // System namespaces are information_schema and any name starting with pg_; they are
        // dropped even when named in schemaNames, so a request for only "pg_catalog" yields an
        // empty list.
        var systemNamespaces = catalog
                              .PgNamespaces.Where(n => n.Value.NspName == "information_schema" ||
                                                       n.Value.NspName.StartsWith("pg_"))
                              .Select(n => n.Value.Oid)
                              .ToList();

        // Schemas are filtered by NspName before descriptors are built, and each descriptor uses
        // the schema's own name as Name with an empty SchemaName.
        foreach (var pgSchema in (schemaNames.Count == 0
                                     ? catalog.PgNamespaces.Values
                                     : catalog.PgNamespaces.Values.Where(n => schemaNames.Contains(n.NspName)))
                .Where(n => !systemNamespaces.Contains(n.Oid)))
            schemaDescriptors.Add
            (
             new DatabaseObjectCreator<ISchema>
             (() => schemaFactory.CreateSchema
              (
               pgSchema
              )
             )
             {
                 Name = pgSchema.NspName,
                 SchemaName = string.Empty
             }
            );

        return schemaDescriptors;
    }
}
