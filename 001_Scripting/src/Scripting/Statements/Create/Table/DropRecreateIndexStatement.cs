/*
 * Combines two builders over one DropAndRecreateIndex: DROP INDEX first, then the create, which
 * receives the scripting options.
 */
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table {
    public class DropRecreateIndexStatement : Statement<DropAndRecreateIndex> {

        public DropRecreateIndexStatement(ScriptingOptions options) : base(
            new DropIndexBuilder(),
            new CreateIndexBuilder(options)) {
        }
    }
}
