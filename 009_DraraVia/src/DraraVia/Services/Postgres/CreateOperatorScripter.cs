/*
 * Produces the creation script text for one operator. It looks up the operator by OID, converts it
 * with OperatorFactory, builds the statement's parse tree, and formats that tree with the operator
 * formatter.
 */
using Catalogs;
using DatabaseObjects.Postgres;
using Scripting.Formatting;
using Scripting.Statements.Create.Table;
using DraraVia.Controllers;

namespace DraraVia.Services.Postgres;

public class CreateOperatorScripter : ICreateOperatorScripter, IObjectScripter
{
    public string GetScript(PgCatalog pgCatalog, uint operatorId)
    {
        var pgOperator = pgCatalog.PgOperators[new Oid(operatorId)];

        var createOperatorStatement = new CreateOperatorStatement();
        var parseTreeNode = createOperatorStatement.Build(OperatorFactory.Create(pgOperator));
        var scriptFormatter = new ScriptFormatter(FormatterFactory.CreateOperatorFormatter);
        return scriptFormatter.Format(parseTreeNode).ScriptText();
    }
}
