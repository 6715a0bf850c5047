/*
 * Emits revoke statements for object privileges that the deployment target has and the source
 * lacks, with the sides swapped relative to the grant planner. Each object comparison marked
 * Different is scanned for ACL-item sub-comparisons that exist only on the target or differ. Each
 * one yields a statement from the revoke builder, added with the target-side ACL item as the
 * affected object.
 */
using Comparison;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning
{
    public class RevokePrivilegesPlanner : Planner
    {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, IComparisonModelsQuerier comparisonModelsQuerier)
        {
            var objectsToBeAltered = script.FullComparison.Where(c => c.Status() == DiffStatus.Different).ToList();
            var toY = script.Direction == ScriptingDirection.DeployingToY;
            // Deploying to Y makes Y the target, so privileges only in Y are revoked; otherwise
            // privileges only in X are revoked.
            var status = toY ? DiffStatus.OnlyInY : DiffStatus.OnlyInX;

            objectsToBeAltered.ForEach(diff =>
            {
                // ACL items marked Different reach both this planner and the grant planner, and
                // each lists only the privileges that its own side holds alone.
                var granteesToBeDropped = diff.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.AclItem && (s.Status() == status || s.Status() == DiffStatus.Different)).ToList();

                if (granteesToBeDropped.Count > 0)
                {
                    granteesToBeDropped.ForEach(grantee =>
                    {
                        var revokeStatementBuilder = new RevokePrivilegesStatement();

                        var grantedTo = ((toY ? grantee.YObject : grantee.XObject) as ObjectAcl).Grantee;

                        var revokeStatement = new ScriptStatement(
                            statementType: StatementType.GrantPrivileges,
                            rootOfStatement: revokeStatementBuilder.Build(new NewPrivilegesDifference
                            {
                                ComparisonObjectType = diff.ComparisonObjectType,
                                Privileges = grantee.SubComparisons.Where(s => s.Status() == status).Select(s => s.Name).ToList(),
                                Grantee = grantedTo,
                                SchemaName = diff.SchemaName,
                                Name = diff.Name
                            }));

                        script.AddScriptStatement(
                            statement: revokeStatement,
                            affectedObject: toY ? grantee.YObject : grantee.XObject,
                            relatedComparison: diff);
                    });
                }
            });
        }
    }
}
