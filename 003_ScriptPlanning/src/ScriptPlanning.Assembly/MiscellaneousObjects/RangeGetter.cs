/*
 * Builds one deferred creator per range type, named by the range name and its namespace name, and
 * filters by schema when a list is given. Unlike the getters that read key/value pairs, each
 * catalog item is used directly and passed whole to the factory.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning
{
    public static class RangeGetter
    {
        public static List<DatabaseObjectCreator<IRange>> GetRanges(PgCatalog catalog, string? schemaName = null)
            => GetRanges(catalog, string.IsNullOrWhiteSpace(schemaName) ? [] : [schemaName]);

        public static List<DatabaseObjectCreator<IRange>> GetRanges(PgCatalog catalog, List<string>? schemaNames = null)
        {
            // Null becomes empty, so an absent list and an empty list both return all ranges.
            schemaNames ??= [];

            var ranges = new List<DatabaseObjectCreator<IRange>>();
            foreach (var pgRange in catalog.PgRanges)
            {
                ranges.Add(new DatabaseObjectCreator<IRange>(() =>
                 {
                     return RangeFactory.Create(pgRange);
                 })
                {
                    Name = pgRange.RangeName,
                    SchemaName = pgRange.NspName,
                });
            }

            return schemaNames?.Count > 0 ? ranges.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : ranges;
        }
    }
}
