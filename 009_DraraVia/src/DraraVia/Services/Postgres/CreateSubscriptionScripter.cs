/*
 * Produces the creation script text for one subscription. It looks up the subscription by OID and
 * converts, builds and formats it.
 */
using Catalogs;
using DatabaseObjects.Postgres;
using Scripting.Formatting;
using Scripting.Statements.Create.Table;
using DraraVia.Controllers;

namespace DraraVia.Services.Postgres;

public class CreateSubscriptionScripter : ICreateSubscriptionScripter, IObjectScripter
{
    public string GetScript(PgCatalog pgCatalog, uint subscriptionId)
    {
        // PgSubscriptions must be populated in the catalog before this call, since it is indexed
        // here without a null check.
        var pgSubscription = pgCatalog.PgSubscriptions![new Oid(subscriptionId)];
        
        var statement = new CreateSubscriptionStatement();
        var parseTreeNode = statement.Build(SubscriptionFactory.Create(pgSubscription));
        var scriptFormatter = new ScriptFormatter(FormatterFactory.CreateSubscriptionFormatter);
        return scriptFormatter.Format(parseTreeNode).ScriptText();
    }
}
