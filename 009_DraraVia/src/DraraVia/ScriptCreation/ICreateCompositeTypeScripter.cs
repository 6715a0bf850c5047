/*
 * Declares scripting one composite type, picked by id from a catalog, under scripting options.
 */
using Catalogs;
using Scripting.Statements.Create.Table;

namespace DraraVia.Controllers;

public interface ICreateCompositeTypeScripter
{
    public string GetScript(PgCatalog catalog, ScriptingOptions scriptingOptions,
        uint compositeTypeId);
}
