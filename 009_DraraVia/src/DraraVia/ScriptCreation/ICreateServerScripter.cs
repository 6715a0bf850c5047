/*
 * Declares scripting one server, picked by id from a catalog, under scripting options.
 */
using Catalogs;
using Scripting.Statements.Create.Table;

namespace DraraVia.Controllers;

public interface ICreateServerScripter
{
    public string GetScript(PgCatalog catalog, ScriptingOptions scriptingOptions,
        uint serverId);
}
