/*
 * Combines two builders over one DropAndRecreateEnum. The DROP TYPE for the old enum comes first
 * and the create for the new enum second, so the drop always comes before the recreate.
 */
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table.Builders.TableDefinition;

namespace Scripting.Statements.Create.Table {
    public class DropRecreateEnumStatement : Statement<DropAndRecreateEnum> {
        public DropRecreateEnumStatement(ScriptingOptions scriptingOptions) : base(
            new DropEnumBuilder(),
            new CreateEnumBuilder(scriptingOptions)) {
        }
    }
}
