/*
 * Scripts a view change as a drop followed by a re-creation: the statement is given the drop
 * builder first and the create builder second, and both build from the same DropAndRecreateView.
 */
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table;

namespace Scripting.Statements.Create.Table
{
    public class DropRecreateViewStatement : Statement<DropAndRecreateView>
    {
        public DropRecreateViewStatement()
            : base(new DropviewBuilder(), new CreateViewBuilder())
        {
        }
    }

    public class DropviewBuilder : ClauseBuilder<DropAndRecreateView>
    {
        public DropviewBuilder()
            : base(NonTerminalType.DROP_VIEW)
        {
        }

        protected override Node BuildClause(DropAndRecreateView dropAndRecreateView)
        {
            // Reuses the generic drop statement with the VIEW keyword, so only the view held in
            // ViewToDrop shapes this clause.
            var dropStatement = new DropObjectStatement<IView>(KeyWords.VIEW);

            return dropStatement.Build(dropAndRecreateView.ViewToDrop);
        }
    }
}
