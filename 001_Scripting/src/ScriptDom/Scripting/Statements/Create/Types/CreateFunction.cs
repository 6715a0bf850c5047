/*
 * Adapts a drop-and-recreate function difference to CreateFunctionStatement. It builds the
 * statement for FunctionToCreate using the options given at construction.
 */
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class CreateFunctionBuilder : ClauseBuilder<DropAndRecreateFunction>
    {
        public CreateFunctionBuilder(ScriptingOptions options) : base(NonTerminalType.CREATE_FUNCTION) { Options = options; }
        private ScriptingOptions Options { get; }


        protected override Node BuildClause(DropAndRecreateFunction dropAndRecreateFunction)
        {
            // A new statement is created on each call, so no statement instance is shared between
            // functions.
            var createFunctionStatement = new CreateFunctionStatement(Options);
            return createFunctionStatement.Build(dropAndRecreateFunction.FunctionToCreate);
        }
    }
}
