/*
 * Declares scripting one tablespace, picked by id from a catalog, under scripting options.
 */
using Catalogs;
using Scripting.Statements.Create.Table;

namespace DraraVia.Controllers;

public interface ICreateTablespaceScripter
{
    public string GetScript(PgCatalog catalog, ScriptingOptions scriptingOptions,
        uint tablespaceId);
}
