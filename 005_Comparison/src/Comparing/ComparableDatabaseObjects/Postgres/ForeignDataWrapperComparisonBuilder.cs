/*
 * Compares foreign data wrappers across the whole source. There is no schema to filter on, and no
 * preparers beyond the base builder's property and privilege comparison.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class ForeignDataWrapperComparisonBuilder : ObjectComparisonBuilder<IForeignDataWrapper>
{
    public ForeignDataWrapperComparisonBuilder(ISchemaSource x, ISchemaSource y) : base(x, y)
    {
    }

    public override string Description => "foreign data wrappers";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.ForeignDataWrapper;

    /// <summary>
    /// GetForeignDataWrappers takes no schema list, so schemaNames, which is null from the
    /// two-argument constructor, is not used.
    /// </summary>
    protected override List<DatabaseObjectCreator<IForeignDataWrapper>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetForeignDataWrappers();
}
