/*
 * Compares conversions between two sources by giving the base builder a description, an object
 * type and a fetch. The fetch passes schemaNames on to GetConversions, unlike the cast and access
 * method builders.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class ConversionComparisonBuilder : ObjectComparisonBuilder<IConversion>
{
    public ConversionComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "conversions";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Conversion;

    protected override List<DatabaseObjectCreator<IConversion>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetConversions(schemaNames);
}
