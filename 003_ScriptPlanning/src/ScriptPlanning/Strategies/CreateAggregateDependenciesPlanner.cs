/*
 * For a CREATE AGGREGATE change, returns the indices of CREATE FUNCTION changes that match the
 * aggregate's SFuncSchema and SFuncName. It also returns the indices of CREATE composite type
 * changes that match its STypeSchema and STypeName. Comparisons use exact string equality on both
 * schema and name, and other statement types give an empty list.
 */
using DatabaseObjects;
using Scripting;
using System.Collections.Generic;

namespace ScriptPlanning;

/// <summary>
/// HelperClass to get Dependencies for Aggregate changes.
/// </summary>
public class CreateAggregateDependenciesPlanner : IEdgeCalculator
{
    public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
    {
        var scriptStatement = scriptChange.Statement;
        var startNodes = new List<int>();

        if (scriptStatement.StatementType == StatementType.CreateAggregate)
        {
            var @object = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as IAggregate;

            foreach (var i in typeIndex.OfAny(StatementType.CreateFunction, StatementType.CreateCompositeType))
            {
                var changeObj = allChanges[i];

                if (changeObj.Statement.StatementType == StatementType.CreateFunction)
                {
                    var function = (changeObj.Comparison.XObject ?? changeObj.Comparison.YObject) as IFunction;

                    // Functions are compared by BaseName, not Name, against SFuncName, together
                    // with an exact schema match.
                    if (function.SchemaName == @object.SFuncSchema && function.BaseName == @object.SFuncName)
                    {
                        startNodes.Add(i);
                    }
                }
                else if (changeObj.Statement.StatementType == StatementType.CreateCompositeType)
                {
                    var t = (changeObj.Comparison.XObject ?? changeObj.Comparison.YObject) as ICompositeType;
                    // Composite types are compared by Name against STypeName, and their schema
                    // must also equal STypeSchema.
                    if (t.SchemaName == @object.STypeSchema && t.Name == @object.STypeName)
                    {
                        startNodes.Add(i);
                    }
                }
            }
        }
        return startNodes;
    }
}
