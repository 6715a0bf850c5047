/*
 * Compares the text search configurations of the given schema on each side. It has no preparers of
 * its own, only the options' property comparers and, unless ignored, privileges.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class TextSearchConfigurationComparisonBuilder : ObjectComparisonBuilder<ITextSearchConfiguration>
{
    public TextSearchConfigurationComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "text search configurations";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.TextSearchConfiguration;

    /// <summary>
    /// With an empty schema, the base passes null here instead of a one-name list.
    /// </summary>
    protected override List<DatabaseObjectCreator<ITextSearchConfiguration>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetTextSearchConfigurations(schemaNames);
}
