/*
 * Produces the creation script text for one sequence. It looks up the sequence by OID, converts it
 * with SequenceFactory, then builds the statement with the given scripting options and formats it
 * with the sequence formatter.
 */
using Catalogs;
using DatabaseObjects.Postgres;
using Scripting.Formatting;
using Scripting.Statements.Create.Table;
using DraraVia.Controllers;

namespace DraraVia.Services.Postgres;

public class CreateSequenceScripter : ICreateSequenceScripter
{
    public string GetScript(PgCatalog pgCatalog, ScriptingOptions scriptingOptions, uint sequenceId)
    {
        var pgSequence = pgCatalog.PgSequences[new Oid(sequenceId)];

        var createSequenceStatement = new CreateSequenceStatement(scriptingOptions);
        var parseTreeNode = createSequenceStatement.Build(SequenceFactory.Create(pgSequence));
        var scriptFormatter = new ScriptFormatter(FormatterFactory.CreateSequenceFormatter);
        return scriptFormatter.Format(parseTreeNode).ScriptText();
    }
}
