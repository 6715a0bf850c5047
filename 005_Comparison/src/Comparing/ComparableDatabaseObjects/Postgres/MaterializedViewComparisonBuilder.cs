/*
 * Compares the materialized views of the given schema on each side. Besides the base builder's
 * steps, each pair compares its storage parameters as child objects.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class MaterializedViewComparisonBuilder : ObjectComparisonBuilder<IMaterializedView>
{
    public MaterializedViewComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "materialized views";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.MaterializedView;

    protected override List<DatabaseObjectCreator<IMaterializedView>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetMaterializedViews(schemaNames);

    protected override IEnumerable<IComparisonPreparer<IMaterializedView>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        // Storage parameters form a StorageParameter sub-comparison with the view's own options.
        // This is the same kind the table builder attaches to tables and to unique and primary key
        // constraints.
        yield return Sub<IMaterializedView, IStorageParameter>(ComparisonObjectType.StorageParameter, comparisonOptions);
    }
}
