/*
 * When a table is created, returns the function creations referenced by its column defaults or
 * CHECK constraints. Those expressions are collected from the table object, read XObject first. If
 * none remain after dropping blank ones, the method returns without reading the type index.
 * Otherwise, each CreateFunction change whose BaseName DependencyExpressionMatcher finds in any
 * expression is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;

namespace ScriptPlanning
{
    public class FunctionUsedByTableEdgeCalculator : IEdgeCalculator
    {
        public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
        {
            var result = new List<int>();
            if (scriptChange.Statement.StatementType != StatementType.CreateTable)
                return result;

            var table = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as ITable;
            if (table == null)
                return result;

            var exprs = new List<string>();
            // A null column or constraint list is simply skipped, so a table with neither gives no
            // expressions.
            if (table.Columns != null)
            {
                foreach (var c in table.Columns)
                    if (!string.IsNullOrWhiteSpace(c.Default)) exprs.Add(c.Default);
            }
            if (table.CheckConstraints != null)
            {
                foreach (var ck in table.CheckConstraints)
                    if (!string.IsNullOrWhiteSpace(ck.Expression)) exprs.Add(ck.Expression);
            }
            // No defaults or checks means no function can be referenced, so the type index is
            // never read.
            if (exprs.Count == 0)
                return result;

            foreach (var f in typeIndex.Of(StatementType.CreateFunction))
            {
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
