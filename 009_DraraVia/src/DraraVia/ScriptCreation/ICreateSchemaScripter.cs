/*
 * Declares scripting one schema, picked by id from a catalog, under scripting options.
 */
using Catalogs;
using Scripting.Statements.Create.Table;

namespace DraraVia.Controllers;

public interface ICreateSchemaScripter
{
    public string GetScript(PgCatalog catalog, ScriptingOptions scriptingOptions,
        uint schemaId);
}
