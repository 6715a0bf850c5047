/*
 * Turns each aggregate item from the catalog into a deferred creator named by aggregate name and
 * schema, then keeps only the requested schemas if any are listed. The item itself, not a
 * key/value pair, is captured and passed to the factory when the creator runs.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

using System.Collections.Generic;

namespace ScriptPlanning
{
    public static class AggregatesGetter
    {
        public static List<DatabaseObjectCreator<IAggregate>> GetAggregates(PgCatalog catalog, string? schemaName = null)
            => GetAggregates(catalog, string.IsNullOrWhiteSpace(schemaName) ? [] : [schemaName]);

        public static List<DatabaseObjectCreator<IAggregate>> GetAggregates(PgCatalog catalog, List<string>? schemaNames = null)
        {
            schemaNames ??= [];

            var aggregates = new List<DatabaseObjectCreator<IAggregate>>();
            foreach (var pgAggregate in catalog.PgAggregates)
            {
                aggregates.Add(new DatabaseObjectCreator<IAggregate>(() =>
                {
                    return AggregateFactory.Create(pgAggregate);
                })
                {
                    Name = pgAggregate.AggName,
                    SchemaName = pgAggregate.AggSchema,
                });
            }

            // Matching is exact and case-sensitive, so "Public" does not match "public".
            return schemaNames?.Count > 0 ? aggregates.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : aggregates;
        }
    }
}
