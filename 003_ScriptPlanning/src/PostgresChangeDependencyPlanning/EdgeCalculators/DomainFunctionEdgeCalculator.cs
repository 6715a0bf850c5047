/*
 * Links domain creations and function changes through the domain's CHECK expressions. When a
 * domain is created, it returns each CreateFunction change whose BaseName
 * DependencyExpressionMatcher finds in one of those expressions. When a function is dropped, it
 * returns each DropType change whose object is a domain with such an expression. DomainExpressions
 * gathers the expressions for both branches, and any other statement type yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScriptPlanning
{
    public class DomainFunctionEdgeCalculator : IEdgeCalculator
    {
        public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
        {
            var result = new List<int>();

            var type = scriptChange.Statement.StatementType;
            if (type == StatementType.CreateDomain)
            {
                var domain = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as DatabaseObjects.IDomain;
                // A null or non-domain object gives an empty list, which ends the method at the
                // next check.
                var exprs = DomainExpressions(domain);
                if (exprs.Count == 0)
                    return result;

                foreach (int index in typeIndex.Of(StatementType.CreateFunction))
                {
                    if (allChanges[index].Statement.StatementType != StatementType.CreateFunction) continue;
                    var func = (allChanges[index].Comparison.XObject ?? allChanges[index].Comparison.YObject) as DatabaseObjects.IFunction;
                    if (func == null) continue;

                    if (exprs.Any(e => DependencyExpressionMatcher.ReferencesFunction(e, func.BaseName)))
                        result.Add(index);
                }
            }
            else if (type == StatementType.DropFunction)
            {
                // Drops read YObject first, while creations read XObject first.
                var func = (scriptChange.Comparison.YObject ?? scriptChange.Comparison.XObject) as DatabaseObjects.IFunction;
                if (func == null)
                    return result;

                foreach (int index in typeIndex.Of(StatementType.DropType))
                {
                    if (allChanges[index].Statement.StatementType != StatementType.DropType) continue;

                    // A DropType change for a type that is not a domain casts to null here. It
                    // yields no expressions, so it is never added.
                    var domain = (allChanges[index].Comparison.YObject ?? allChanges[index].Comparison.XObject) as DatabaseObjects.IDomain;
                    var exprs = DomainExpressions(domain);
                    if (exprs.Any(e => DependencyExpressionMatcher.ReferencesFunction(e, func.BaseName)))
                        result.Add(index);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the domain's non-blank CHECK expressions in their order. It gives an empty list
        /// when the domain or its constraint list is null.
        /// </summary>
        private static System.Collections.Generic.List<string> DomainExpressions(DatabaseObjects.IDomain d)
        {
            var exprs = new System.Collections.Generic.List<string>();
            if (d?.CheckConstraints != null)
            {
                foreach (var c in d.CheckConstraints)
                    if (!string.IsNullOrWhiteSpace(c.Expression)) exprs.Add(c.Expression);
            }
            return exprs;
        }
    }
}
