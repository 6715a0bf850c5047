/*
 * Builds an IStatistics from an extended statistics row and a map of column rows keyed by table
 * oid, then picks the kind from the letters in StxKind.
 */
using Catalogs;
using Catalogs.V2;
using PgStatisticExt = Catalogs.V2.PgStatisticExt;
using Utils;

namespace DatabaseObjects.Postgres
{
    public static class StatisticsFactory
    {
        public static IStatistics Create(PgStatisticExt statistics, IDictionary<Oid, List<PgStatisticsTableAttribute>> attributes)
        {
            // The lookup uses the table's oid, StxRelId, not the statistics object's own oid; a
            // table with no entry gives an empty column list.
            List<PgStatisticsTableAttribute> statisticsAttributes = attributes.ContainsKey(statistics.StxRelId) ? attributes[statistics.StxRelId] : new List<PgStatisticsTableAttribute>();
            // Oid comes from NameUtils.HashName over StxName, not from a catalog oid.
            Statistics stat = new Statistics
            {
                Name = statistics.StxName,
                SchemaName = statistics.StxNamespace,
                Owner = statistics.StxOwner,
                Oid = NameUtils.HashName(statistics.StxName),
                Table = new DatabaseObjectName 
                { 
                    Name = statistics.RelName, 
                    SchemaName = statistics.RelNamespace 
                },
                Columns = statisticsAttributes
                    .Select(a => new ColumnName 
                    { 
                        Name = a.AttName 
                    }).ToList<IColumnName>()
            };

            // Both 'f' and 'd' give ALL, 'f' alone gives DEPENDENCIES and 'd' alone gives
            // NDISTINCT; with neither letter, StatisticsKindValue keeps the enum's default value.
            if (statistics.StxKind.Contains('f') && statistics.StxKind.Contains('d'))
                stat.StatisticsKindValue = StatisticsKind.ALL;
            else if (statistics.StxKind.Contains('f'))
                stat.StatisticsKindValue = StatisticsKind.DEPENDENCIES;
            else if (statistics.StxKind.Contains('d'))
                stat.StatisticsKindValue = StatisticsKind.NDISTINCT;

            return stat;
        }
    }
}
