/*
 * Compares composite types between two sources by giving the base builder a description, an object
 * type and a fetch that passes schemaNames on. It also overrides GetPreparers to yield exactly one
 * preparer, built by Sub for IColumn under ComparisonObjectType.Column, so the columns of each
 * type take part as well.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class CompositeTypeComparisonBuilder : ObjectComparisonBuilder<ICompositeType>
{
    public CompositeTypeComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "composite types";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.CompositeType;

    protected override List<DatabaseObjectCreator<ICompositeType>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetCompositeTypes(schemaNames);

    protected override IEnumerable<IComparisonPreparer<ICompositeType>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        yield return Sub<ICompositeType, IColumn>(ComparisonObjectType.Column, comparisonOptions);
    }
}
