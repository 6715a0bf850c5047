/*
 * Adds one create-schema statement for each schema the base planner's ObjectsToBeCreated reports.
 * The scripting options are passed to the SQL writer, and each statement is registered with its
 * comparison.
 */
using DatabaseObjects;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;

namespace ScriptPlanning;

public class CreateSchemaPlanner : Planner
{
    public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
    {
        var schemasToBeCreated = ObjectsToBeCreated<ISchema>(script);

        schemasToBeCreated.ForEach(c =>
        {
            // Uses X when present, otherwise Y.
            var schema = (c.XObject ?? c.YObject) as ISchema;

			var scriptStatement = new ScriptStatement(
				StatementType.CreateSchema,
				CreateSchemaSqlWriter.Write(schema, scriptingOptions)
			);

			script.AddScriptStatement(scriptStatement, schema, c);
		});
    }
}
