/*
 * Declares scripting one index, picked by id from a catalog, under scripting options.
 */
using Catalogs;
using Scripting.Statements.Create.Table;

namespace DraraVia.Controllers;

public interface ICreateIndexScripter
{
    public string GetScript(PgCatalog catalog, ScriptingOptions scriptingOptions, uint index_id);
}
