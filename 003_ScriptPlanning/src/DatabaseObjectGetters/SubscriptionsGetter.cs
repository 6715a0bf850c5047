/*
 * Lists each subscription in the catalog as a deferred creator named by the subscription. Its
 * schema is empty because subscriptions are not schema objects.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class SubscriptionsGetter
{
    public static List<DatabaseObjectCreator<ISubscription>> GetSubscriptions(PgCatalog catalog, List<string>? schemaNames = null)
    {
        //If no schemas are in the list, get all of them
        List<DatabaseObjectCreator<ISubscription>> subscriptions = new List<DatabaseObjectCreator<ISubscription>>();
        
        foreach (var pgSubscription in catalog.PgSubscriptions)
        {
            // No factory work happens here; each delegate builds its own subscription only when
            // invoked.
            subscriptions.Add(new DatabaseObjectCreator<ISubscription>(() => SubscriptionFactory.Create(pgSubscription.Value))
            {
                Name = pgSubscription.Value.SubName,
                SchemaName = string.Empty
            });
        }
        
        return subscriptions;
    }
}
