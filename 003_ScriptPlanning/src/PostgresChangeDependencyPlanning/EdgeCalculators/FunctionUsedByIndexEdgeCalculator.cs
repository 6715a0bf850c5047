/*
 * When an index is created, returns the function creations used by its predicate or expression
 * columns. The expressions are gathered first, and if there are none the method returns before
 * looking at any function. Otherwise, each CreateFunction change whose BaseName
 * DependencyExpressionMatcher finds in one of them is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;

namespace ScriptPlanning
{
    public class FunctionUsedByIndexEdgeCalculator : IEdgeCalculator
    {
        public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
        {
            var result = new List<int>();
            if (scriptChange.Statement.StatementType != StatementType.CreateIndex)
                return result;

            var idx = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as IIndex;
            if (idx == null)
                return result;

            var exprs = new List<string>();
            // A partial-index predicate is searched alongside the expression columns.
            if (!string.IsNullOrWhiteSpace(idx.Predicate)) exprs.Add(idx.Predicate);
            if (idx.Columns != null)
            {
                // Plain columns, with IsExpression false, add nothing even if their Expression is
                // set.
                foreach (var c in idx.Columns)
                    if (c.IsExpression && !string.IsNullOrWhiteSpace(c.Expression)) exprs.Add(c.Expression);
            }
            if (exprs.Count == 0)
                return result;

            foreach (var f in typeIndex.Of(StatementType.CreateFunction))
            {
                // The type is checked again, so a stray index entry of another type is ignored.
                if (allChanges[f].Statement.StatementType != StatementType.CreateFunction) continue;
                var func = (allChanges[f].Comparison.XObject ?? allChanges[f].Comparison.YObject) as IFunction;
                if (func == null) continue;

                if (exprs.Any(e => DependencyExpressionMatcher.ReferencesFunction(e, func.BaseName)))
                    result.Add(f);
            }
            return result;
        }
    }
}
