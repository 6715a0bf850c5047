/*
 * Compares collations between two sources by giving the base builder a description, an object type
 * and a fetch. The fetch passes schemaNames on to GetCollations, as the aggregate and conversion
 * builders do.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class CollationComparisonBuilder : ObjectComparisonBuilder<ICollation>
{
    public CollationComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "collations";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Collation;

    protected override List<DatabaseObjectCreator<ICollation>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetCollations(schemaNames);
}
