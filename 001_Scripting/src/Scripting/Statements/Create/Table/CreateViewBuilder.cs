/*
 * Supplies the create half of a drop-and-recreate view change. It builds a full CREATE VIEW
 * statement tree for ViewToCreate and returns that tree as this clause's node.
 */
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table {

    public class CreateViewBuilder : ClauseBuilder<DropAndRecreateView> {
        public CreateViewBuilder() : base(NonTerminalType.CREATE_VIEW)
        {
        }

        protected override Node BuildClause(DropAndRecreateView dropAndRecreateView) {
            // With null options, CreateViewStatement gives its owner and privilege clauses fresh
            // default ScriptingOptions, and false leaves out OR REPLACE.
            var createViewStatement = new CreateViewStatement(null, false);
            return createViewStatement.Build(dropAndRecreateView.ViewToCreate);
        }
    }
}
