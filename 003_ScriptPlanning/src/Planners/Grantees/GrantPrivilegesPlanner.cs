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

            objectsToBeAltered.ForEach(diff =>
            {
                var granteesToBeAdded = diff.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.AclItem && (s.Status() == DiffStatus.OnlyInX || s.Status() == DiffStatus.Different)).ToList();

                if (granteesToBeAdded.Count > 0)
                {
                    granteesToBeAdded.ForEach(grantee =>
                    {
                        var grantStatementBuilder = new GrantPrivilegesStatement();

                        var grantedTo = (grantee.XObject as ObjectAcl).Grantee;

                        var grantStatement = new ScriptStatement(
                            statementType: StatementType.GrantPrivileges, 
                            rootOfStatement: grantStatementBuilder.Build(new NewPrivilegesDifference
                            {
                                ComparisonObjectType = diff.ComparisonObjectType,
                                Privileges = grantee.SubComparisons.Where(s => s.Status() == DiffStatus.OnlyInX).Select(s => s.Name).ToList(),
                                Grantee = grantedTo,
                                SchemaName = diff.SchemaName,
                                Name = diff.Name
                            }));

                        script.AddScriptStatement(
                            statement: grantStatement,
                            affectedObject: grantee.XObject,
                            relatedComparison: diff);
                    });
                }
            });
        }
    }
}
