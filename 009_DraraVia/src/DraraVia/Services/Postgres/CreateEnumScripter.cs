/*
 * Produces the creation script text for one enum. It looks up the enum's type row by OID, builds
 * it with EnumFactory, which also receives the whole catalog, then builds and formats the
 * statement using the given scripting options.
 */
using Catalogs;
using DatabaseObjects.Postgres;
using Scripting.Formatting;
using Scripting.Statements.Create.Table;
using DraraVia.Controllers;

namespace DraraVia.Services.Postgres;

public class CreateEnumScripter : ICreateEnumScripter
{
    public string GetScript(PgCatalog pgCatalog, ScriptingOptions scriptingOptions, uint enumId)
    {
        var pgEnum = pgCatalog.PgTypes[new Oid(enumId)];

        var createEnumStatement = new CreateEnumStatement(scriptingOptions);
        var parseTreeNode = createEnumStatement.Build(EnumFactory.Create(pgCatalog, pgEnum));
        var scriptFormatter = new ScriptFormatter(FormatterFactory.CreateEnumFormatter);
        return scriptFormatter.Format(parseTreeNode).ScriptText();
    }
}
