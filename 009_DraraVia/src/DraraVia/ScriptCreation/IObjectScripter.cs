/*
 * Declares scripting the object with the given id from a catalog.
 */
using Catalogs;
using Scripting.Statements.Create.Table;

namespace DraraVia.Controllers;

public interface IObjectScripter
{
    public string GetScript(PgCatalog catalog, uint database_id);
}
