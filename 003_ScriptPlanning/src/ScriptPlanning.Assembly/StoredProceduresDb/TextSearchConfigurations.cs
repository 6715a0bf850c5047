/*
 * Builds one deferred creator per text search configuration, labelled with the configuration name
 * and namespace, and narrows to the requested schemas if any. The factory builds the configuration
 * from the row only when the creator runs its delegate.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning
{
    public static class TextSearchConfigurationsGetter
    {
        public static List<DatabaseObjectCreator<ITextSearchConfiguration>> GetTextSearchConfigurations(PgCatalog catalog, string? schemaName = null)
            => GetTextSearchConfigurations(catalog, string.IsNullOrWhiteSpace(schemaName) ? [] : [schemaName]);

        public static List<DatabaseObjectCreator<ITextSearchConfiguration>> GetTextSearchConfigurations(PgCatalog catalog, List<string>? schemaNames = null)
        {
            // Null becomes empty, so both null and an empty list return every configuration.
            schemaNames ??= [];

            var TextSearchConfigurations = new List<DatabaseObjectCreator<ITextSearchConfiguration>>();
            foreach (var pgTsConfig in catalog.PgTsConfigs)
            {
                TextSearchConfigurations.Add(new DatabaseObjectCreator<ITextSearchConfiguration>(() =>
                {
                    return TextSearchConfigurationFactory.Create(pgTsConfig.Value);
                })
                {
                    Name = pgTsConfig.Value.CfgName,
                    SchemaName = pgTsConfig.Value.CfgNamespace,
                });
            }

            // The filtered branch returns a new list; the unfiltered branch returns the list built
            // above.
            return schemaNames?.Count > 0 ? TextSearchConfigurations.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : TextSearchConfigurations;
        }
    }
}
