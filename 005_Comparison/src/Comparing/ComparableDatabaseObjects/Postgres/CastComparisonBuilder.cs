/*
 * Compares casts through the base builder. It is built from the two sources alone, with no schema
 * pair, and its fetch ignores schemaNames when calling GetCasts.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class CastComparisonBuilder : ObjectComparisonBuilder<ICast>
{
    public CastComparisonBuilder(ISchemaSource x, ISchemaSource y) : base(x, y)
    {
    }

    public override string Description => "casts";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Cast;

    protected override List<DatabaseObjectCreator<ICast>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetCasts();
}
