/*
 * Creates a Subscription from its catalog row. It wraps each publication name in a schema-less
 * DatabaseObjectName and translates the synchronous commit text into a SyncCommit value.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public static class SubscriptionFactory
    {
        public static ISubscription Create(PgSubscription pgSubscription)
        {
            // SchemaName is empty because subscriptions are not schema-qualified.
            Subscription subscription = new Subscription
            {
                Oid = pgSubscription.Oid.Value,
                Name = pgSubscription.SubName,
                SchemaName = string.Empty,
                Owner = pgSubscription.SubOwner,
                ConnectionString = pgSubscription.SubConnInfo,
                Enabled = pgSubscription.SubEnabled,
                SlotName = pgSubscription.SubSlotName,
                Database = pgSubscription.SubDb
            };

            // Each publication name becomes its own entry in the catalog's order, so two names
            // give two DatabaseObjectName values with empty schemas.
            subscription.Publications = pgSubscription.SubPublications
                .Select(s => new DatabaseObjectName { SchemaName = string.Empty, Name = s })
                .ToList();

            // Matching is exact and case-sensitive: "remote_apply" gives REMOTE_APPLY, while "ON"
            // or any unlisted value throws a plain Exception and no subscription is returned.
            switch (pgSubscription.SubSyncCommit)
            {
                case "off":
                    subscription.SyncCommitValue = SyncCommit.OFF;
                    break;
                case "on":
                    subscription.SyncCommitValue = SyncCommit.ON;
                    break;
                case "remote_apply":
                    subscription.SyncCommitValue = SyncCommit.REMOTE_APPLY;
                    break;
                case "remote_write":
                    subscription.SyncCommitValue = SyncCommit.REMOTE_WRITE;
                    break;
                case "local":
                    subscription.SyncCommitValue = SyncCommit.LOCAL;
                    break;
                default:
                    throw new Exception();
            }

            return subscription;
        }
    }
}
