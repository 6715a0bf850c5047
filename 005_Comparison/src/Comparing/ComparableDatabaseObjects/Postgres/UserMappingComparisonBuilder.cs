/*
 * Compares user mappings between two sources. It takes no schema names, and GetObjects ignores the
 * schemaNames it receives, reading whatever GetUserMappings returns for each side.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class UserMappingComparisonBuilder : ObjectComparisonBuilder<IUserMapping>
{
    public UserMappingComparisonBuilder(ISchemaSource x, ISchemaSource y) : base(x, y)
    {
    }

    public override string Description => "user mappings";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.UserMapping;

    protected override List<DatabaseObjectCreator<IUserMapping>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetUserMappings();
}
