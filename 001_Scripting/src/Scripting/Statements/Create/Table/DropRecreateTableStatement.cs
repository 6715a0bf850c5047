/*
 * Combines two builders over one DropAndRecreateTable. DROP TABLE for the old table comes first,
 * then the create for the new one, and only the create receives the options.
 */
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table.Builders.TableDefinition;

namespace Scripting.Statements.Create.Table {
    public class DropRecreateTableStatement : Statement<DropAndRecreateTable> {

        public DropRecreateTableStatement(ScriptingOptions scriptingOptions) : base(
            new DropTableBuilder(),
            new CreateTableBuilder(scriptingOptions)) {
        }
    }
}
