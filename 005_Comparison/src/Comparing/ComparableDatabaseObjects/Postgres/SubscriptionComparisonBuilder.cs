/*
 * Compares subscriptions across the whole source with no schema filter, and compares the
 * publications each subscription lists as one text per side.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class SubscriptionComparisonBuilder : ObjectComparisonBuilder<ISubscription>
{
    public SubscriptionComparisonBuilder(ISchemaSource x, ISchemaSource y) : base(x, y)
    {
    }

    public override string Description => "subscriptions";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Subscription;

    protected override List<DatabaseObjectCreator<ISubscription>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetSubscriptions();

    protected override IEnumerable<IComparisonPreparer<ISubscription>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        // Publications are joined with ', ' in their order. When the two texts match, no
        // difference is added.
        yield return new NamesComparer<ISubscription>(nameof(ISubscription.Publications));
    }
}
