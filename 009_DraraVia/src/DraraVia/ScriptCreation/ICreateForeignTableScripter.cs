/*
 * Declares scripting one foreign table, picked by id from a catalog, under scripting options.
 */
using Catalogs;
using Scripting.Statements.Create.Table;

namespace DraraVia.Controllers;

public interface ICreateForeignTableScripter 
{
    public string GetScript(PgCatalog catalog, ScriptingOptions scriptingOptions,
        uint foreignTableId);
}
