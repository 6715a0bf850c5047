/*
 * Moves a materialized view to the source side's tablespace when the two sides name different
 * tablespaces, emitting one statement against the target-side view.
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
    public class AlterMViewTablespacePlanner : IAlterPlanner<IMaterializedView>
    {
        public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<IMaterializedView> mViewComparison)
        {
            // Equal tablespace values produce no statement.
            if (mViewComparison.X.Tablespace == mViewComparison.Y.Tablespace)
            {
                return;
            }

            IMaterializedView mViewObject = script.Direction == ScriptingDirection.DeployingToY ? mViewComparison.Y : mViewComparison.X;
            // Deploying to Y alters Y's view into X's tablespace; deploying to X does the reverse.
            var tablespaceName = script.Direction == ScriptingDirection.DeployingToY ? mViewComparison.X.Tablespace : mViewComparison.Y.Tablespace;

            var scriptStatement = new ScriptStatement(StatementType.AlterMaterializedViewTablespace, AlterMaterializedViewTablespaceSqlWriter.Write(mViewObject.SchemaName, mViewObject.Name, tablespaceName));

            script.AddScriptStatement(scriptStatement, mViewObject, mViewComparison);
        }
    }
}
