/*
 * Plans one ALTER DATABASE tablespace statement for each compared database whose Tablespace
 * property differs, altering the deployment target side and taking the new tablespace name from
 * the other side.
 */
using Comparison;
using Comparison.Difference;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Alter.Database;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;


public class AlterDatabaseTablespacePlanner : Planner
{
    public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
    {
        var allObjectsToAlter = ObjectsToBeAltered<Comparing.ComparableDatabaseObjects.Interfaces.IDatabase>(script);
        // Only databases whose Tablespace difference is marked Different get a statement;
        // databases that match produce nothing.
        var allDatabasesToAlter = allObjectsToAlter.Where(d => d.Differences.Any(diff => diff.PropertyName == "Tablespace" && diff.Status == DiffStatus.Different));

        foreach (Comparison.Comparison<Comparing.ComparableDatabaseObjects.Interfaces.IDatabase> databaseToAlter in allDatabasesToAlter)
        {
            // The cast exposes the XValue and YValue read below.
            var difference = databaseToAlter.Differences.First(d => d.DifferenceProperty == Comparison.DifferenceProperty.Tablespace) as Difference<DatabaseObjects.IDatabase>;

            // Deploying to Y alters the Y database with the X value; any other direction alters X
            // with the Y value.
            var targetDatabase = script.Direction == ScriptingDirection.DeployingToY ? databaseToAlter.YObject : databaseToAlter.XObject;
            IDatabaseTablespaceDifference dbDifference = new DatabaseTablespaceDifference()
            {
                DatabaseToAlter = targetDatabase.Name,
                NewTablespaceName = (script.Direction == ScriptingDirection.DeployingToY ? difference.XValue : difference.YValue) as string
            };

            // The statement is recorded together with its target database, comparison and
            // tablespace difference.
            script.AddScriptStatement(
                new ScriptStatement(new AlterDatabaseTablespaceStatement().Build(dbDifference), StatementType.AlterDatabaseTablespace),
                targetDatabase, databaseToAlter, new[] { difference });
        }
    }
}
