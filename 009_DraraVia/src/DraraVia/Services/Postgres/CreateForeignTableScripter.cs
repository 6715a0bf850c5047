/*
 * Produces the creation script text for one foreign table using the given scripting options.
 */
using Catalogs;
using DatabaseObjects.Postgres;
using Scripting.Formatting;
using Scripting.Statements.Create.Table;
using DraraVia.Controllers;

namespace DraraVia.Services.Postgres;

public class CreateForeignTableScripter : ICreateForeignTableScripter
{
    public string GetScript(PgCatalog pgCatalog, ScriptingOptions scriptingOptions, uint foreignTableId)
    {
        // Finds the row by relation OID with First, which throws InvalidOperationException when no
        // foreign table matches. The factory also receives the catalog's inheritance, attribute
        // and check-constraint collections.
        var pgRangeCanonicalForm = pgCatalog.PgForeignTables.First(f => f.FtRelId == new Oid(foreignTableId));

        var createForeignTableFactory = new CreateForeignTableStatement(scriptingOptions);
        var parseTreeNode = createForeignTableFactory.Build(ForeignTableFactory.Create(pgRangeCanonicalForm, pgCatalog.PgForeignTableInheritances, pgCatalog.PgOrdinaryForeignTableAttributes, pgCatalog.PgCheckConstraints));
        var scriptFormatter = new ScriptFormatter(FormatterFactory.CreateForeignTableFormatter);
        return scriptFormatter.Format(parseTreeNode).ScriptText();
    }
}
