/*
 * Lists every event trigger in the catalog as a deferred creator named by the trigger. Its schema
 * is empty because event triggers sit outside schemas.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class EventTriggersGetter
{
    public static List<DatabaseObjectCreator<IEventTrigger>> GetEventTriggers(PgCatalog catalog, List<string>? schemaNames = null)
    {
        //If no schemas are in the list, get all of them
        List<DatabaseObjectCreator<IEventTrigger>> eventTriggers = new List<DatabaseObjectCreator<IEventTrigger>>();
        
        foreach (var pgEventTrigger in catalog.PgEventTriggers)
        {
            // The catalog's event triggers are iterated as plain items rather than keyed pairs, so
            // the whole entry goes to the factory.
            eventTriggers.Add(new DatabaseObjectCreator<IEventTrigger>(() => EventTriggerFactory.Create(pgEventTrigger))
            {
                Name = pgEventTrigger.EvtName,
                SchemaName = string.Empty
            });
        }
        
        return eventTriggers;
    }
}
