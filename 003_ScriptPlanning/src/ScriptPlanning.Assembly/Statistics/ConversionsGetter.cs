/*
 * Creates one deferred creator per conversion in the catalog, labelled by conversion name and
 * schema. The factory receives the row's value only when the delegate is invoked.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

using System.Collections.Generic;

namespace ScriptPlanning
{
    public static class ConversionsGetter
    {
        public static List<DatabaseObjectCreator<IConversion>> GetConversions(PgCatalog catalog, string? schemaName = null)
          => GetConversions(catalog, string.IsNullOrWhiteSpace(schemaName) ? [] : [schemaName]);

        public static List<DatabaseObjectCreator<IConversion>> GetConversions(PgCatalog catalog, List<string>? schemaNames = null)
        {
            // Null becomes empty, so the count test below leaves every conversion in place.
            schemaNames ??= [];

            var conversions = new List<DatabaseObjectCreator<IConversion>>();
            foreach (var pgConversion in catalog.PgConversions)
            {
                conversions.Add(new DatabaseObjectCreator<IConversion>(() =>
                {
                    return ConversionFactory.Create(pgConversion.Value);
                })
                {
                    Name = pgConversion.Value.ConName,
                    SchemaName = pgConversion.Value.SchemaName,
                });
            }

            // With schemas given, a conversion is kept only if its SchemaName equals one of them
            // exactly; otherwise the list built above is returned itself, not a copy.
            return schemaNames?.Count > 0 ? conversions.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : conversions;
        }
    }
}
