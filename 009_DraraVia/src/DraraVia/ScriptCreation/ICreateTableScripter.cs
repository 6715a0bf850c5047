/*
 * Declares scripting one table, picked by id from a catalog, under scripting options.
 */
using Catalogs;
using Scripting.Statements.Create.Table;

namespace DraraVia.Controllers;

public interface ICreateTableScripter
{
    public string GetScript(PgCatalog catalog, ScriptingOptions scriptingOptions, uint table_id);
}
