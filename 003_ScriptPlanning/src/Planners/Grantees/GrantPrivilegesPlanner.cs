/*
 * Emits GRANT statements for object privileges that the deployment source has and the target
 * lacks. It walks every object comparison marked Different and takes its ACL-item sub-comparisons
 * that exist only on the source or differ. For each such grantee it builds one grant statement,
 * naming the object by schema and name, and links the statement back to the object's comparison.
 */
using Comparison;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning
{
    public class GrantPrivilegesPlanner : Planner
    {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, IComparisonModelsQuerier comparisonModelsQuerier)
        {
            var objectsToBeAltered = script.FullComparison.Where(c => c.Status() == DiffStatus.Different).ToList();
            var toY = script.Direction == ScriptingDirection.DeployingToY;
            // Deploying to Y makes X the source, so items only in X are granted; otherwise items
            // only in Y are granted.
            var status = toY ? DiffStatus.OnlyInX : DiffStatus.OnlyInY;

            objectsToBeAltered.ForEach(diff =>
            {
                var granteesToBeAdded = diff.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.AclItem && (s.Status() == status || s.Status() == DiffStatus.Different)).ToList();

                if (granteesToBeAdded.Count > 0)
                {
                    granteesToBeAdded.ForEach(grantee =>
                    {
                        var grantStatementBuilder = new GrantPrivilegesStatement();

                        var grantedTo = ((toY ? grantee.XObject : grantee.YObject) as ObjectAcl).Grantee;

                        var grantStatement = new ScriptStatement(
                            statementType: StatementType.GrantPrivileges, 
                            rootOfStatement: grantStatementBuilder.Build(new NewPrivilegesDifference
                            {
                                ComparisonObjectType = diff.ComparisonObjectType,
                                Privileges = grantee.SubComparisons.Where(s => s.Status() == status).Select(s => s.Name).ToList(),
                                Grantee = grantedTo,
                                SchemaName = diff.SchemaName,
                                Name = diff.Name
                            }));

                        script.AddScriptStatement(
                            statement: grantStatement,
                            affectedObject: toY ? grantee.XObject : grantee.YObject,
                            relatedComparison: diff);
                    });
                }
            });
        }
    }
}
