/*
 * Compares triggers of the given schemas between two sources. GetObjects reads them with
 * GetTriggers, and GetPreparers adds one preparer, built by Sub, that compares each trigger's
 * events as objects of type TriggerEvent under the same comparison options.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class TriggerFullComparisonBuilder : ObjectComparisonBuilder<ITrigger>
{
    public TriggerFullComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema, string ySchema) : base(x, y, xSchema, ySchema)
    {
    }

    public override string Description => "triggers";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.Trigger;

    protected override List<DatabaseObjectCreator<ITrigger>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetTriggers(schemaNames);

    protected override IEnumerable<IComparisonPreparer<ITrigger>> GetPreparers(ComparisonOptions comparisonOptions)
    {
        yield return Sub<ITrigger, ITriggerEvent>(ComparisonObjectType.TriggerEvent, comparisonOptions);
    }
}
