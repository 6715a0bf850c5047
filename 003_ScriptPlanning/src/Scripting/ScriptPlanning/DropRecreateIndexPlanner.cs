/*
 * Replaces an index with a single drop-and-recreate statement without checking what changed, so
 * every comparison passed in yields a statement.
 */
using DatabaseObjects;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;

namespace ScriptPlanning
{
    using Comparison;
    public class DropRecreateIndexPlanner : IAlterPlanner<IIndex>
    {
        public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<IIndex> indexComparison)
        {
            // Deploying to Y drops Y's index and creates X's; deploying to X swaps the roles.
            IIndex originalIndex = script.Direction == ScriptingDirection.DeployingToY ? indexComparison.Y : indexComparison.X;
            IIndex newIndex = script.Direction == ScriptingDirection.DeployingToY ? indexComparison.X : indexComparison.Y;
            
            var builder = new DropRecreateIndexStatement(scriptingOptions);
            
            var sqlText = builder.Build(new DropAndRecreateIndex()
                {
                    IndexToDrop = originalIndex,
                    IndexToCreate = newIndex
                });

            var scriptStatement = new ScriptStatement(sqlText, StatementType.DropCreateIndex);

            // The statement is tied to the index being created, not the one dropped.
            script.AddScriptStatement(scriptStatement, newIndex, indexComparison);
        }
    }
}
