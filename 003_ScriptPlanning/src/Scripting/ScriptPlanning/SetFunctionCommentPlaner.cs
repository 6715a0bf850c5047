/*
 * Sets a function's comment to the source side's comment when the two sides' comments differ,
 * emitting one comment statement against the target-side function.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Utils;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning
{
    using Comparison;
    public class SetFunctionCommentPlaner : IAlterPlanner<IFunction>
    {
        public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<IFunction> functionComparison)
        {
            // Comments equal by == produce no statement.
            if (functionComparison.X.Comment == functionComparison.Y.Comment)
            {
                return;
            }
            
            IFunction function = script.Direction == ScriptingDirection.DeployingToY ? functionComparison.Y : functionComparison.X;
            // Deploying to Y puts X's comment on Y's function; deploying to X does the reverse.
            var comment = script.Direction == ScriptingDirection.DeployingToY ? functionComparison.X.Comment : functionComparison.Y.Comment;
            
            var builder = new SetFunctionCommentStatement();

            // A new Postgres Function copies the target function's name, schema and arguments but
            // carries the source comment, so the builder scripts the target signature with the new
            // text.
            var sqlText = builder.Build(new DatabaseObjects.Postgres.Function()
            {
                Name = function.Name,
                BaseName = function.BaseName,
                SchemaName = function.SchemaName,
                Arguments = function.Arguments,
                Comment = comment
            });

            var scriptStatement = new ScriptStatement(sqlText, StatementType.ObjectComment);

            script.AddScriptStatement(scriptStatement, function, functionComparison);
        }
    }
}
