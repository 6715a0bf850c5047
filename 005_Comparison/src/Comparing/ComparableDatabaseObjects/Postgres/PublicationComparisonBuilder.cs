/*
 * Compares publications across the whole source with no schema filter, and compares each
 * publication's included tables as text.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class PublicationComparisonBuilder : ObjectComparisonBuilder<IPublication>
{
    public PublicationComparisonBuilder(ISchemaSource x, ISchemaSource y) : base(x, y)
    {
    }

    public override string Description => "publications";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Publication;

    protected override List<DatabaseObjectCreator<IPublication>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetPublications();

    protected override IEnumerable<IComparisonPreparer<IPublication>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        // IncludedTables becomes one text per side, with its names joined by ', ' in their order.
        // A publication missing on one side makes the property OnlyInX or OnlyInY.
        yield return new NamesComparer<IPublication>(nameof(IPublication.IncludedTables));
    }
}
