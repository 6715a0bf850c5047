/*
 * Plugs text search templates into the generic object comparison. The two sources and their
 * schemas go to the base class, and GetObjects reads each side's templates limited to the schema
 * names it receives.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class TextSearchTemplateComparisonBuilder : ObjectComparisonBuilder<ITextSearchTemplate>
{
    public TextSearchTemplateComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "text search templates";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.TextSearchTemplate;

    protected override List<DatabaseObjectCreator<ITextSearchTemplate>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetTextSearchTemplates(schemaNames);
}
