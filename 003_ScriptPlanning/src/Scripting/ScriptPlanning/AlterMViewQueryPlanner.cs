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
            
            if (queryDifference == null || queryDifference.Status != DiffStatus.Different)
            {
                return;
            }

            IMaterializedView oldMView = script.Direction == ScriptingDirection.DeployingToY ? mViewComparison.Y : mViewComparison.X;
            var builder = new DropMaterializedViewStatement();
            var sqlText = builder.Build(oldMView);

            var scriptStatement = new ScriptStatement(sqlText, StatementType.DropMaterializedView);

            script.AddScriptStatement(scriptStatement, oldMView, mViewComparison);

            IMaterializedView newMView = script.Direction == ScriptingDirection.DeployingToY ? mViewComparison.X : mViewComparison.Y;
            var builder2 = new CreateMaterializedViewStatement(scriptingOptions);
            var sqlText2 = builder2.Build(newMView);

            var scriptStatement2 = new ScriptStatement(sqlText2, StatementType.CreateMaterializedView);

            script.AddScriptStatement(scriptStatement2, newMView, mViewComparison);
        }
    }
}
