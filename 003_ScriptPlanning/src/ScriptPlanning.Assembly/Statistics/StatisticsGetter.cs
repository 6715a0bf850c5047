/*
 * Produces a deferred creator for each extended statistics object, named by its statistics name
 * and namespace, and filters by schema when a list is supplied. The delegate passes the statistics
 * item together with the catalog's PgStatisticsTableAttribute collection to the factory.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning
{
    public static class StatisticsGetter
    {
        public static List<DatabaseObjectCreator<IStatistics>> GetStatistics(PgCatalog catalog, string? schemaName = null)
            => GetStatistics(catalog, string.IsNullOrWhiteSpace(schemaName) ? [] : [schemaName]);

        public static List<DatabaseObjectCreator<IStatistics>> GetStatistics(PgCatalog catalog, List<string>? schemaNames = null)
        {
            // Null becomes empty, so an absent list returns every statistics object.
            schemaNames ??= [];

            var statisticsEx = new List<DatabaseObjectCreator<IStatistics>>();
            foreach (var pgStatisticsEx in catalog.PgStatisticsEx)
            {
                statisticsEx.Add(new DatabaseObjectCreator<IStatistics>(() =>
                {
                    return StatisticsFactory.Create(pgStatisticsEx, catalog.PgStatisticsTableAttribute);
                })
                {
                    Name = pgStatisticsEx.StxName,
                    SchemaName = pgStatisticsEx.StxNamespace,
                });
            }

            return schemaNames?.Count > 0 ? statisticsEx.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : statisticsEx;
        }
    }
}
