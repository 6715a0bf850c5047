/*
 * Declares scripting one materialized view, picked by id from a catalog, under scripting options.
 */
using Catalogs;
using Scripting.Statements.Create.Table;

namespace DraraVia.Controllers;

public interface ICreateMaterializedViewScripter
{
    public string GetScript(PgCatalog catalog, ScriptingOptions scriptingOptions,
        uint domainTypeId);
}
