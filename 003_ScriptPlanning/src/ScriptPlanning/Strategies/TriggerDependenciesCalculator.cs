/*
 * For a CREATE TRIGGER change, returns the index of the CREATE TABLE change for its relation,
 * matched by SchemaName and RelationName. It also returns the index of the CREATE FUNCTION change
 * for its function, matched by FunctionSchema and FunctionName against the function's schema and
 * BaseName.
 */
using DatabaseObjects;
using Scripting;
using System.Collections.Generic;

namespace ScriptPlanning;

/// <summary>
/// HelperClass to get Dependencies for Trigger changes.
/// </summary>
public class TriggerDependenciesCalculator : IEdgeCalculator
{
    public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
    {
        var scriptStatement = scriptChange.Statement;
        var startNodes = new List<int>();

        if (scriptStatement.StatementType == StatementType.CreateTrigger)
        {
            var @object = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as ITrigger;

            foreach (var i in typeIndex.OfAny(StatementType.CreateTable, StatementType.CreateFunction))
            {
                var changeObj = allChanges[i];

                if (changeObj.Statement.StatementType == StatementType.CreateTable)
                {
                    var table = (changeObj.Comparison.XObject ?? changeObj.Comparison.YObject) as ITable;

                    // Only created tables are candidates here, so a trigger on a relation of
                    // another kind finds no relation start node.
                    if (table.SchemaName == @object.SchemaName && table.Name == @object.RelationName)
                    {
                        startNodes.Add(i);
                    }
                }
                else if (changeObj.Statement.StatementType == StatementType.CreateFunction)
                {
                    var function = (changeObj.Comparison.XObject ?? changeObj.Comparison.YObject) as IFunction;

                    // BaseName rather than Name is compared, as in the aggregate calculator.
                    if (function.SchemaName == @object.FunctionSchema && function.BaseName == @object.FunctionName)
                    {
                        startNodes.Add(i);
                    }
                }
            }
        }
        return startNodes;
    }
}
