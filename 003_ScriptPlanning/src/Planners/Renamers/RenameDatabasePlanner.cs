/*
 * Plans a database rename for each altered database comparison whose name differs, building a
 * database-rename statement from the name difference.
 */
using Comparison;
using Comparison.Difference;
using Scripting.ParseTree;
using Scripting.ScriptableDifferences.Interfaces;
using Scripting.Statements.Alter.Database;
using DatabaseObjects;
using Comparing;

namespace ScriptPlanning;

public class RenameDatabasePlanner : Planner
{
    public override void Plan(ScriptPlan script, Scripting.Statements.Create.Table.ScriptingOptions scriptingOptions)
    {
        // StatementType.AlterDatabaseName
        var databaseToBeAltered = ObjectsToBeAltered<IDatabase>(script);
        // Only databases with a Name difference marked Different are handled, and the first Name
        // difference found supplies both names.
        foreach (var dbToBeAltered in databaseToBeAltered.Where(d => d.Differences.Any(diff => diff.DifferenceProperty == DifferenceProperty.Name && diff.Status == DiffStatus.Different)))
        {
            var differences = dbToBeAltered.Differences;
            var nameDifferences = differences.First(diff => diff.DifferenceProperty == DifferenceProperty.Name);

            var nameDifference = nameDifferences as Difference<IDatabase>;

            // The source name becomes the new name and the target name is the current one:
            // deploying to Y with X named sales and Y named sales_old renames sales_old to sales.
            var dbNameDifference = new DatabaseNameDifference
            {
                NewNameValue = script.Direction == ScriptingDirection.DeployingToY ? nameDifference.XValue as string : nameDifference.YValue as string,
                Name = script.Direction == ScriptingDirection.DeployingToY ? nameDifference.YValue as string : nameDifference.XValue as string
            };

            var alterDatabaseStatement = new AlterDatabaseNameStatement().Build(dbNameDifference);

            // The name difference is passed as the last argument, alongside the database
            // comparison.
            script.AddScriptStatement(
                statement: new ScriptStatement(alterDatabaseStatement, StatementType.AlterDatabaseName),
                affectedObject: script.Direction == ScriptingDirection.DeployingToY ? nameDifference.Y : nameDifference.X,
                relatedComparison: dbToBeAltered,
                new[] { nameDifference });
        }
    }
}
