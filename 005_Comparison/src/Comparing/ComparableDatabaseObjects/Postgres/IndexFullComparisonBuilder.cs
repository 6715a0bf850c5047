/*
 * Compares the indexes of the given schema on each side. On top of the base builder's steps, it
 * adds a text comparison of the key and included columns.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class IndexFullComparisonBuilder : ObjectComparisonBuilder<IIndex>
{
    public IndexFullComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "indexes";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Index;

    protected override List<DatabaseObjectCreator<IIndex>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetIndexes(schemaNames);

    protected override IEnumerable<IComparisonPreparer<IIndex>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        // Each column is written as its name or expression, then its operator class, DESC and
        // NULLS FIRST when they apply, and the columns are joined by ', ', e.g. 'a DESC,
        // lower(b)'.
        yield return new NamesComparer<IIndex>(nameof(IIndex.Columns), nameof(IIndex.IncludedColumns));
    }
}
