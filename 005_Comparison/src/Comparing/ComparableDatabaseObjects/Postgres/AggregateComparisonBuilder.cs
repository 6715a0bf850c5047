/*
 * Compares aggregates between two sources by giving the base builder a description, an object type
 * and a fetch. Unlike the access method builder, the fetch passes schemaNames on to GetAggregates.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class AggregateComparisonBuilder : ObjectComparisonBuilder<IAggregate>
{
    public AggregateComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "aggregates";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Aggregate;

    protected override List<DatabaseObjectCreator<IAggregate>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetAggregates(schemaNames);
}
