/*
 * Produces the creation script text for one collation. It looks up the collation by OID in the
 * catalog, converts it with CollationFactory, builds the statement's parse tree, and formats that
 * tree with the collation formatter.
 */
using Catalogs;
using DatabaseObjects.Postgres;
using Scripting.Formatting;
using Scripting.Statements.Create.Table;
using DraraVia.Controllers;

namespace DraraVia.Services.Postgres;

public class CreateCollationScripter : ICreateCollationScripter, IObjectScripter
{
    public string GetScript(PgCatalog pgCatalog, uint collationId)
    {
        var pgCollation = pgCatalog.PgCollations[new Oid(collationId)];

        var statement = new CreateCollationStatement();
        var parseTreeNode = statement.Build(CollationFactory.Create(pgCollation));
        var scriptFormatter = new ScriptFormatter(FormatterFactory.CreateCollationFormatter);
        return scriptFormatter.Format(parseTreeNode).ScriptText();
    }
}
