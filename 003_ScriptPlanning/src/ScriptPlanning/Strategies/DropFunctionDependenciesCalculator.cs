/*
 * For a DROP FUNCTION change, returns the indices of DROP AGGREGATE changes whose SFuncSchema and
 * SFuncName equal the function's schema and BaseName. Aggregates that use the function thereby
 * become start nodes for its drop.
 */
using DatabaseObjects;
using Scripting;
using System.Collections.Generic;

namespace ScriptPlanning;

public class DropFunctionDependenciesCalculator : IEdgeCalculator
{
    public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
    {
        var scriptStatement = scriptChange.Statement;
        var startNodes = new List<int>();

        if (scriptStatement.StatementType == StatementType.DropFunction)
        {
            // Drop changes read YObject first and fall back to XObject, the reverse of the create
            // calculators.
            var functionObj = (scriptChange.Comparison.YObject ?? scriptChange.Comparison.XObject) as IFunction;
            foreach (var i in typeIndex.Of(StatementType.DropAggregate))
            {
                var changeObj = allChanges[i];
                if (changeObj.Statement.StatementType == StatementType.DropAggregate)
                {
                    var aggObj = (changeObj.Comparison.YObject ?? changeObj.Comparison.XObject) as IAggregate;

                    if (functionObj.SchemaName == aggObj.SFuncSchema && functionObj.BaseName == aggObj.SFuncName)
                    {
                        startNodes.Add(i);
                    }
                }
            }
        }

        return startNodes;
    }
}
