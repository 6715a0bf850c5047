/*
 * Declares scripting one sequence, picked by id from a catalog, under scripting options.
 */
using Catalogs;
using Scripting.Statements.Create.Table;

namespace DraraVia.Controllers;

public interface ICreateSequenceScripter 
{
    public string GetScript(PgCatalog pgCatalog, ScriptingOptions scriptingOptions, uint sequenceId);
}
