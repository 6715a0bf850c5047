/*
 * Compares the statistics objects of the given schema on each side. It adds a text comparison of
 * the table each one is defined on and of its columns.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class StatisticsComparisonBuilder : ObjectComparisonBuilder<IStatistics>
{
    public StatisticsComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "statistics";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Statistics;

    protected override List<DatabaseObjectCreator<IStatistics>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetStatistics(schemaNames);

    protected override IEnumerable<IComparisonPreparer<IStatistics>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        // Table and Columns each give a separate difference. Columns are joined with ', ' in their
        // order, so the same columns in another order count as different.
        yield return new NamesComparer<IStatistics>(nameof(IStatistics.Table), nameof(IStatistics.Columns));
    }
}
