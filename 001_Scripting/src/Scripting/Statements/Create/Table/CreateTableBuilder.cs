/*
 * Adapts table creation to a DropAndRecreateTable difference. The clause builds a full
 * CreateTableStatement with the stored ScriptingOptions for the difference's TableToCreate, and
 * returns that statement's tree as the CREATE_TABLE clause.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;
using Scripting.ParseTree;

namespace Scripting.Statements.Create.Table
{

    public class CreateTableBuilder : ClauseBuilder<DropAndRecreateTable>
    {
        public CreateTableBuilder(ScriptingOptions scriptingOptions) : base(NonTerminalType.CREATE_TABLE)
        {
                ScriptingOptions = scriptingOptions;
        }

        public ScriptingOptions ScriptingOptions { get; }

        protected override ParseTree.Node BuildClause(DropAndRecreateTable dropAndRecreateTable)
        {
            var tableBuilder = new CreateTableStatement(ScriptingOptions);
            return tableBuilder.Build(dropAndRecreateTable.TableToCreate);
        }

    }

}
