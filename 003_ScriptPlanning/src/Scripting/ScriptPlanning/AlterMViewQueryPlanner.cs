/*
 * Replaces a materialized view whose query differs between the two sides by dropping the
 * target-side view and creating the source-side one. The drop statement is added before the create
 * statement, and both are linked to the same comparison. Differences in other properties produce
 * nothing here.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Utils;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;

namespace ScriptPlanning
{
    using Comparison;
    public class AlterMViewQueryPlanner : IAlterPlanner<IMaterializedView>
    {
        public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<IMaterializedView> mViewComparison)
        {
            var queryDifference = mViewComparison.Differences.FirstOrDefault(d => d.DifferenceProperty == DifferenceProperty.Query);
            
            // A missing Query difference, or one whose status is anything but Different, ends
            // planning without statements.
            if (queryDifference == null || queryDifference.Status != DiffStatus.Different)
            {
                return;
            }

            // When deploying to Y, Y holds the existing view to drop and X the definition to
            // create; deploying to X swaps them.
            IMaterializedView oldMView = script.Direction == ScriptingDirection.DeployingToY ? mViewComparison.Y : mViewComparison.X;
            var dropBuilder = new DropMaterializedViewStatement();
            var dropSql = dropBuilder.Build(oldMView);

            var dropStatement = new ScriptStatement(dropSql, StatementType.DropMaterializedView);

            script.AddScriptStatement(dropStatement, oldMView, mViewComparison);

            IMaterializedView newMView = script.Direction == ScriptingDirection.DeployingToY ? mViewComparison.X : mViewComparison.Y;
            var createBuilder = new CreateMaterializedViewStatement(scriptingOptions);
            var createSql = createBuilder.Build(newMView);

            var createStatement = new ScriptStatement(createSql, StatementType.CreateMaterializedView);

            script.AddScriptStatement(createStatement, newMView, mViewComparison);
        }
    }
}
