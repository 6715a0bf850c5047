/*
 * Declares scripting one function, picked by id from a catalog, under scripting options.
 */
using Catalogs;
using Scripting.Statements.Create.Table;

namespace DraraVia.Controllers;

public interface ICreateFunctionScripter 
{
    public string GetScript(PgCatalog catalog, ScriptingOptions scriptingOptions,
        uint functionId);
}
