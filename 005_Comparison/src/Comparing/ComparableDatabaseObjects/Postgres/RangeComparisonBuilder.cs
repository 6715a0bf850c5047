using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class RangeComparisonBuilder : ObjectComparisonBuilder<IRange>
{
    public RangeComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "ranges";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Range;

    protected override List<DatabaseObjectCreator<IRange>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetRanges(schemaNames);
}
