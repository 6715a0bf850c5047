/*
 * Compares databases through the base builder. It is built from the two sources alone, with no
 * schema pair, and its fetch calls GetDatabases while ignoring schemaNames.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class DatabaseFullComparisonBuilder : ObjectComparisonBuilder<IDatabase>
{
    public DatabaseFullComparisonBuilder(ISchemaSource x, ISchemaSource y) : base(x, y)
    {
    }

    public override string Description => "databases";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Database;

    protected override List<DatabaseObjectCreator<IDatabase>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetDatabases();
}
