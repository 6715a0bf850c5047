/*
 * Compares event triggers for the whole source. The two-argument base constructor leaves both
 * schemas empty, so every trigger is read and pairs by schema and name.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class EventTriggerComparisonBuilder : ObjectComparisonBuilder<IEventTrigger>
{
    public EventTriggerComparisonBuilder(ISchemaSource x, ISchemaSource y) : base(x, y)
    {
    }

    public override string Description => "event triggers";

    protected override ComparisonObjectType ObjectType => ComparisonObjectType.EventTrigger;

    /// <summary>
    /// GetEventTriggers takes no schema list, so schemaNames goes unused here.
    /// </summary>
    protected override List<DatabaseObjectCreator<IEventTrigger>> GetObjects(ISchemaSource source, List<string> schemaNames) =>
        source.GetEventTriggers();
}
