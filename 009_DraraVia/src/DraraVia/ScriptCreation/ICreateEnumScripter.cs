/*
 * Declares scripting one enum, picked by id from a catalog, under scripting options.
 */
using Catalogs;
using Scripting.Statements.Create.Table;

namespace DraraVia.Controllers;

public interface ICreateEnumScripter
{
    public string GetScript(PgCatalog pgCatalog, ScriptingOptions scriptingOptions, uint enumId);
}
