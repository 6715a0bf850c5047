/*
 * Compares the enum types of the given schema on each side. The base builder reads, pairs and
 * compares them, and each enum pair also compares its labels as child objects.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class EnumComparisonBuilder : ObjectComparisonBuilder<IEnum>
{
    public EnumComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "enums";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Enum;

    protected override List<DatabaseObjectCreator<IEnum>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetEnums(schemaNames);

    protected override IEnumerable<IComparisonPreparer<IEnum>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        // Labels are compared as EnumLabel children under each enum pair, with the same options as
        // the enums.
        yield return Sub<IEnum, IEnumLabel>(ComparisonObjectType.EnumLabel, comparisonOptions);
    }
}
