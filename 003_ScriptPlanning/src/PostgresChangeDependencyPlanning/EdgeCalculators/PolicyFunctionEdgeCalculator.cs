/*
 * Orders policy changes against the tables and functions they use. Creating a policy returns the
 * creation of its target table, matched by schema and name. It also returns each created function
 * whose BaseName appears in the policy's USING or CHECK expression. Dropping a function returns
 * each policy drop whose expressions reference it. PolicyExpressions supplies those expressions
 * for both branches, and other statement types return an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScriptPlanning
{
    public class PolicyFunctionEdgeCalculator : IEdgeCalculator
    {
        public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
        {
            var result = new List<int>();

            var type = scriptChange.Statement.StatementType;
            if (type == StatementType.CreatePolicy)
            {
                var policy = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as DatabaseObjects.IPolicy;
                // A null policy yields no expressions and fails the Table check, so the loop below
                // adds nothing.
                var exprs = PolicyExpressions(policy);
                // One pass over table and function creations serves both tests. Each index has a
                // single statement type, so it can be added at most once.
                foreach (int index in typeIndex.OfAny(StatementType.CreateTable, StatementType.CreateFunction))
                {
                    // The target table is matched by schema and name with ordinal equality; a
                    // policy whose Table is null links to no table.
                    if (policy?.Table != null
                        && allChanges[index].Statement.StatementType == StatementType.CreateTable)
                    {
                        var table = (allChanges[index].Comparison.XObject ?? allChanges[index].Comparison.YObject) as DatabaseObjects.ITable;
                        if (table != null
                            && table.SchemaName == policy.Table.SchemaName
                            && table.Name == policy.Table.Name)
                        {
                            result.Add(index);
                        }
                    }

                    // Function references are checked only when the policy has at least one
                    // non-blank expression.
                    if (exprs.Count > 0
                        && allChanges[index].Statement.StatementType == StatementType.CreateFunction)
                    {
                        var func = (allChanges[index].Comparison.XObject ?? allChanges[index].Comparison.YObject) as DatabaseObjects.IFunction;
                        if (func != null && exprs.Any(e => DependencyExpressionMatcher.ReferencesFunction(e, func.BaseName)))
                            result.Add(index);
                    }
                }
            }
            else if (type == StatementType.DropFunction)
            {
                // A drop reads YObject first; a non-function object ends the method with an empty
                // list.
                var func = (scriptChange.Comparison.YObject ?? scriptChange.Comparison.XObject) as DatabaseObjects.IFunction;
                if (func == null)
                    return result;

                foreach (int index in typeIndex.Of(StatementType.DropPolicy))
                {
                    if (allChanges[index].Statement.StatementType != StatementType.DropPolicy)
                        continue;

                    var policy = (allChanges[index].Comparison.YObject ?? allChanges[index].Comparison.XObject) as DatabaseObjects.IPolicy;
                    // A policy that cannot be cast gives an empty list here, so Any is false and
                    // the change is skipped.
                    var exprs = PolicyExpressions(policy);
                    if (exprs.Any(e => DependencyExpressionMatcher.ReferencesFunction(e, func.BaseName)))
                        result.Add(index);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns USING and then CHECK, leaving out blank ones; a null policy gives an empty list.
        /// </summary>
        private static System.Collections.Generic.List<string> PolicyExpressions(DatabaseObjects.IPolicy p)
        {
            var exprs = new System.Collections.Generic.List<string>();
            if (p != null)
            {
                if (!string.IsNullOrWhiteSpace(p.Using)) exprs.Add(p.Using);
                if (!string.IsNullOrWhiteSpace(p.Check)) exprs.Add(p.Check);
            }
            return exprs;
        }
    }
}
