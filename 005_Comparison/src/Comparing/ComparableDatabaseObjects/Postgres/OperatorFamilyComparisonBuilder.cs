using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class OperatorFamilyComparisonBuilder : ObjectComparisonBuilder<IOperatorFamily>
{
    public OperatorFamilyComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "operator families";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.OperatorFamily;

    protected override List<DatabaseObjectCreator<IOperatorFamily>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetOperatorFamilies(schemaNames);
}
