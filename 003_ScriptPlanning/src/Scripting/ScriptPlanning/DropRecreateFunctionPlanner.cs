/*
 * Drops and recreates a function in one statement when its argument list or return type differs
 * between the two sides, registering the statement against the new function.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;
using Utils;

namespace ScriptPlanning
{
    using Comparison;
    public class DropRecreateFunctionPlanner : IAlterPlanner<IFunction>
    {
        public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison<IFunction> functionComparison)
        {
            var argumentComparisons = functionComparison.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.FunctionArgument);

            // Planning goes on when any argument sub-comparison is not Identical; with no argument
            // sub-comparisons, or all Identical, only a ReturnType difference lets it continue.
            if (argumentComparisons.Count() == 0 || argumentComparisons.All(s => s.Status() == DiffStatus.Identical))
            {
                if (!functionComparison.Differences.Any(d => d.DifferenceProperty == DifferenceProperty.ReturnType))
                {
                    return;
                }
            }

            // When deploying to Y, Y is the function to drop and X the one to create; deploying to
            // X swaps them.
            IFunction originalFunction = script.Direction == ScriptingDirection.DeployingToY ? functionComparison.Y : functionComparison.X;
            IFunction newFunction = script.Direction == ScriptingDirection.DeployingToY ? functionComparison.X : functionComparison.Y;

            var builder = new DropRecreateFunctionStatement(scriptingOptions);

            var sqlText = builder.Build(new DropAndRecreateFunction()
                {
                    FunctionToDrop = originalFunction,
                    FunctionToCreate = newFunction
                });

            var scriptStatement = new ScriptStatement(sqlText, StatementType.DropCreateFunction);

            // The statement is tied to the function being created, not the one dropped.
            script.AddScriptStatement(scriptStatement, newFunction, functionComparison);
        }
    }
}
