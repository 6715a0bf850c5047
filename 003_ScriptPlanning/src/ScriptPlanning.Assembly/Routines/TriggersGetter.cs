/*
 * Builds a deferred creator for each trigger row, tagged with the schema of the table the trigger
 * sits on, and filters by that schema when any are requested. The delegate passes only the trigger
 * row to one shared maker.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning
{
    public static class TriggersGetter
    {
        public static List<DatabaseObjectCreator<ITrigger>> GetTriggers(PgCatalog catalog, string? schemaName = null)
            => GetTriggers(catalog, string.IsNullOrWhiteSpace(schemaName) ? [] : [schemaName]);

        public static List<DatabaseObjectCreator<ITrigger>> GetTriggers(PgCatalog catalog, List<string>? schemaNames = null)
        {
            schemaNames ??= [];

            var triggers = new List<DatabaseObjectCreator<ITrigger>>();
            var triggerMaker = new TriggerMaker();
            foreach (var pgTrigger in catalog.PgV2Triggers)
            {
                triggers.Add(new DatabaseObjectCreator<ITrigger>(() =>
                {
                    return triggerMaker.CreateTrigger(pgTrigger.Value);
                })
                {
                    // The name joins trigger and table with a dot, so trigger audit on table
                    // orders becomes "audit.orders" and equal trigger names on different tables
                    // stay apart.
                    Name = pgTrigger.Value.TgName + '.' + pgTrigger.Value.RelationName,
                    SchemaName = pgTrigger.Value.RelationNspName,
                });
            }

            return schemaNames?.Count > 0 ? triggers.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : triggers;
        }
    }
}
