/*
 * Combines two builders over one DropAndRecreateFunction. The DROP for the old function is emitted
 * first and the create for the new one second, and the options are passed only to the create half.
 */
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table.Builders.TableDefinition;

namespace Scripting.Statements.Create.Table {
    public class DropRecreateFunctionStatement : Statement<DropAndRecreateFunction> {

        public DropRecreateFunctionStatement(ScriptingOptions options) : base(
            new DropFunctionBuilder(),
            new CreateFunctionBuilder(options)) {
        }
    }
}
