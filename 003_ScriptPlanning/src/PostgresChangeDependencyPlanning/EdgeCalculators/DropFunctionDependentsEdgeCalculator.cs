/*
 * When a function is dropped, returns the drops of operators, casts, event triggers and tables
 * that refer to it by the function's BaseName. Each candidate from the type index is cast
 * according to its statement type and then tested. An operator is tested by exact ordinal match of
 * its Function name. Casts and event triggers go through RefersTo on their function reference, and
 * tables through RefersTo on column defaults and CHECK expressions. A candidate whose type is none
 * of these four, or whose object cannot be cast, keeps dependsOn false and is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScriptPlanning
{
    public class DropFunctionDependentsEdgeCalculator : IEdgeCalculator
    {
        public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
        {
            var result = new List<int>();
            if (scriptChange.Statement.StatementType != StatementType.DropFunction)
                return result;

            var func = (scriptChange.Comparison.YObject ?? scriptChange.Comparison.XObject) as DatabaseObjects.IFunction;
            if (func == null)
                return result;

            foreach (var index in typeIndex.OfAny(StatementType.DropOperator, StatementType.DropCast, StatementType.DropEventTrigger, StatementType.DropTable))
            {
                var type = allChanges[index].Statement.StatementType;
                bool dependsOn = false;

                if (type == StatementType.DropOperator)
                {
                    var op = (allChanges[index].Comparison.YObject ?? allChanges[index].Comparison.XObject) as DatabaseObjects.IOperator;
                    // This uses exact ordinal equality, whereas casts and event triggers go
                    // through RefersTo.
                    dependsOn = op?.Function != null && string.Equals(op.Function.Name, func.BaseName, StringComparison.Ordinal);
                }
                else if (type == StatementType.DropCast)
                {
                    var cast = (allChanges[index].Comparison.YObject ?? allChanges[index].Comparison.XObject) as DatabaseObjects.ICast;
                    dependsOn = cast != null && RefersTo(cast.WithFunction, func.BaseName);
                }
                else if (type == StatementType.DropEventTrigger)
                {
                    var et = (allChanges[index].Comparison.YObject ?? allChanges[index].Comparison.XObject) as DatabaseObjects.IEventTrigger;
                    dependsOn = et != null && RefersTo(et.FunctionName, func.BaseName);
                }
                else if (type == StatementType.DropTable)
                {
                    var table = (allChanges[index].Comparison.YObject ?? allChanges[index].Comparison.XObject) as DatabaseObjects.ITable;
                    if (table != null)
                    {
                        // Column defaults come first, then CHECK expressions; a reference in any
                        // one of them is enough.
                        var exprs = new List<string>();
                        if (table.Columns != null)
                            exprs.AddRange(table.Columns.Where(c => !string.IsNullOrWhiteSpace(c.Default)).Select(c => c.Default));
                        if (table.CheckConstraints != null)
                            exprs.AddRange(table.CheckConstraints.Where(c => !string.IsNullOrWhiteSpace(c.Expression)).Select(c => c.Expression));

                        dependsOn = exprs.Any(e => RefersTo(e, func.BaseName));
                    }
                }

                if (dependsOn)
                    result.Add(index);
            }
            return result;
        }

        /// <summary>
        /// Returns false when either string is null, empty or whitespace, so a cast with no
        /// WithFunction never matches. Otherwise DependencyRegexCache.WholeWordMatch decides.
        /// </summary>
        private static bool RefersTo(string reference, string name)
        {
            return !string.IsNullOrWhiteSpace(reference) && !string.IsNullOrWhiteSpace(name)
                && DependencyRegexCache.WholeWordMatch(reference, name);
        }
    }
}
