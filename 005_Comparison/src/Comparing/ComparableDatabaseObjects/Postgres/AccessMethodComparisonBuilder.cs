/*
 * Compares access methods between two sources by giving the base builder a description, an object
 * type and a fetch. The fetch passes no schema names to GetAccessMethods, so the schema list has
 * no effect here.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class AccessMethodComparisonBuilder : ObjectComparisonBuilder<IAccessMethod>
{
    public AccessMethodComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "access methods";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.AccessMethod;

    protected override List<DatabaseObjectCreator<IAccessMethod>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetAccessMethods();
}
