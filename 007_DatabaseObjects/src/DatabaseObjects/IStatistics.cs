/*
 * Describes an extended statistics object over columns of a named table, with a kind and an owner.
 */
namespace DatabaseObjects {
    public interface IStatistics : INameable {
        string Owner { get; set; }
        StatisticsKind StatisticsKindValue { get; set; }
        ITableName Table { get; set; }
        List<IColumnName> Columns { get; set; }
    }
}
