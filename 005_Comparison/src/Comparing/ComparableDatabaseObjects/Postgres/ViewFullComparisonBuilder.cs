/*
 * Compares views of the given schemas between two sources, read with GetViews. GetPreparers adds a
 * column comparison for each view through Sub, unless the options ask to ignore view columns, in
 * which case no preparer is yielded.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class ViewFullComparisonBuilder : ObjectComparisonBuilder<IView>
{
    public ViewFullComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "views";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.View;

    protected override List<DatabaseObjectCreator<IView>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetViews(schemaNames);

    protected override IEnumerable<IComparisonPreparer<IView>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        if (!comparisonOptions.IgnoreViewColumns)
            yield return Sub<IView, IColumn>(ComparisonObjectType.Column, comparisonOptions);
    }
}
