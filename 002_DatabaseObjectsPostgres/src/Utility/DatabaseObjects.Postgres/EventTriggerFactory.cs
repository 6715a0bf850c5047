/*
 * Builds event trigger models either from dump values or from a PgEventTrigger catalog row,
 * mapping the row's one-letter enabled code onto EventTriggerEnabledMode.
 */
using Catalogs;
using Utils;

namespace DatabaseObjects.Postgres
{
    class EventTrigger : DatabaseObjectName, IEventTrigger
    {
        public string EventName { get; set; }
        public string FunctionName { get; set; }
        public EventTriggerEnabledMode EnabledMode { get; set; }
        public string Owner { get; set; }
    }

    public static class EventTriggerFactory
    {
        /// <summary>
        /// Dump-created triggers get no owner or Oid and are always in Origin mode, since the dump
        /// values passed here carry no enabled code.
        /// </summary>
        public static IEventTrigger CreateFromDump(string name, string eventName, string functionName)
        {
            return new EventTrigger
            {
                Name = name,
                SchemaName = string.Empty,
                EventName = eventName,
                FunctionName = functionName,
                EnabledMode = EventTriggerEnabledMode.Origin
            };
        }

        public static IEventTrigger Create(PgEventTrigger pgEventTrigger)
        {
            // The Oid is computed by NameUtils.HashName from the trigger name rather than read
            // from the row, so it depends only on EvtName.
            var retval = new EventTrigger
            {
                Name = pgEventTrigger.EvtName,
                SchemaName = string.Empty,
                EventName = pgEventTrigger.EvtEvent,
                FunctionName = pgEventTrigger.FunctionName,
                Owner = pgEventTrigger.Owner,
                Oid = NameUtils.HashName(pgEventTrigger.EvtName)
            };
            // A maps to Always, D to Disabled and R to Replica; any other value, including null,
            // falls to the default and gives Origin.
            switch (pgEventTrigger.EvtEnabled)
            {
                case "A":
                    retval.EnabledMode = EventTriggerEnabledMode.Always;
                    break;
                case "D":
                    retval.EnabledMode = EventTriggerEnabledMode.Disabled;
                    break;
                case "R":
                    retval.EnabledMode = EventTriggerEnabledMode.Replica;
                    break;
                default:
                    retval.EnabledMode = EventTriggerEnabledMode.Origin;
                    break;
            }

            return retval;
        }
    }
}
