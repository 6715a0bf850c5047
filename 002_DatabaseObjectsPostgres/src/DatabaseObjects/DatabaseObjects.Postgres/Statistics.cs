/*
 * Model of an extended statistics object: its owner, kind, the table it covers and its columns.
 */
using Catalogs;
using Catalogs.V2;

namespace DatabaseObjects.Postgres
{
    public class Statistics : DatabaseObjectName, IStatistics
    {
        public string Owner { get; set; }
        public StatisticsKind StatisticsKindValue { get; set; }
        public ITableName Table { get; set; }
        public List<IColumnName> Columns { get; set; }
    }
}
