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

            objectsToBeAltered.ForEach(diff =>
            {
                var granteesToBeDropped = diff.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.AclItem && (s.Status() == DiffStatus.OnlyInY || s.Status() == DiffStatus.Different)).ToList();

                if (granteesToBeDropped.Count > 0)
                {
                    granteesToBeDropped.ForEach(grantee =>
                    {
                        var revokeStatementBuilder = new RevokePrivilegesStatement();

                        var grantedTo = (grantee.YObject as ObjectAcl).Grantee;

                        var revokeStatement = new ScriptStatement(
                            statementType: StatementType.GrantPrivileges,
                            rootOfStatement: revokeStatementBuilder.Build(new NewPrivilegesDifference
                            {
                                ComparisonObjectType = diff.ComparisonObjectType,
                                Privileges = grantee.SubComparisons.Where(s => s.Status() == DiffStatus.OnlyInY).Select(s => s.Name).ToList(),
                                Grantee = grantedTo,
                                SchemaName = diff.SchemaName,
                                Name = diff.Name
                            }));

                        script.AddScriptStatement(
                            statement: revokeStatement,
                            affectedObject: grantee.YObject,
                            relatedComparison: diff);
                    });
                }
            });
        }
    }
}
