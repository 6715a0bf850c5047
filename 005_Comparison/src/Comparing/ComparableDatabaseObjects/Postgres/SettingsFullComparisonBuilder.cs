/*
 * Compares configuration parameters read from each whole source, with no schema filter. The
 * parameter sets are paired by the base builder, and each pair compares its single parameters as
 * child objects.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class SettingsFullComparisonBuilder : ObjectComparisonBuilder<IConfigurationParameters>
{
    public SettingsFullComparisonBuilder(ISchemaSource x, ISchemaSource y) : base(x, y)
    {
    }

    public override string Description => "configuration parameters";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.ConfigurationParameters;

    protected override List<DatabaseObjectCreator<IConfigurationParameters>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetSettings();

    protected override IEnumerable<IComparisonPreparer<IConfigurationParameters>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        // Single parameters are compared as ConfigurationParameter children of each set, with the
        // same options as the set itself.
        yield return Sub<IConfigurationParameters, IConfigurationParameter>(ComparisonObjectType.ConfigurationParameter, comparisonOptions);
    }
}
