/*
 * Supplies the drop half of a drop-and-recreate function change. It uses DropFunctionStatement, so
 * the output has the function's signature clause rather than only its name, and it returns that
 * tree as this clause's node.
 */
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table {
    public class DropFunctionBuilder : ClauseBuilder<DropAndRecreateFunction> {
        public DropFunctionBuilder() : base(NonTerminalType.DROP_FUNCTION)
        {
        }

        protected override Node BuildClause(DropAndRecreateFunction dropAndRecreateFunction) {
            var dropFunctionStatement = new DropFunctionStatement();
            return dropFunctionStatement.Build(dropAndRecreateFunction.FunctionToDrop);
        }
    }
}
