/*
 * For a CREATE FUNCTION change, collects the bare names of its return type and argument types,
 * then returns the indices of create changes the function relies on. A created table or
 * materialized view matches when its schema and name equal ReturnTypeSchema and ReturnType. A
 * created composite type, domain, enum or range matches when its name alone is among the collected
 * names.
 */
using DatabaseObjects;
using Scripting;
using System;
using System.Collections.Generic;

namespace ScriptPlanning;

public class FunctionDependenciesCalculator : IEdgeCalculator
{
    public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
    {
        var stmt = scriptChange.Statement;
        var startNodes = new List<int>();

        if (stmt.StatementType == StatementType.CreateFunction)
        {
            var function = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as IFunction;
            // The set is ordinal, so names match case-sensitively and a type used by several
            // arguments is held once.
            var referencedTypeNames = new HashSet<string>(StringComparer.Ordinal);
            if (!string.IsNullOrEmpty(function.ReturnType))
            {
                // StripType removes the schema and array markers, so "s.mood[]" is stored as
                // "mood". The later type match therefore ignores the schema.
                referencedTypeNames.Add(StripType(function.ReturnType));
            }
            if (function.Arguments != null)
            {
                foreach (var arg in function.Arguments)
                {
                    if (!string.IsNullOrWhiteSpace(arg.ArgumentType))
                    {
                        referencedTypeNames.Add(StripType(arg.ArgumentType));
                    }
                }
            }

            foreach (var i in typeIndex.OfAny(StatementType.CreateTable, StatementType.CreateMaterializedView,
                StatementType.CreateCompositeType, StatementType.CreateDomain, StatementType.CreateEnum, StatementType.CreateRange))
            {
                var changeObj = allChanges[i];
                var stType = changeObj.Statement.StatementType;
                // With a return type, table and materialized view changes are checked here and
                // then skipped by continue. Without one they fall through to the type branch,
                // which does not accept them, so they never match.
                if (!string.IsNullOrEmpty(function.ReturnType) &&
                    (stType == StatementType.CreateTable || stType == StatementType.CreateMaterializedView))
                {
                    var relation = changeObj.Comparison.XObject ?? changeObj.Comparison.YObject;
                    // ReturnType is compared here as stored, without StripType, alongside
                    // ReturnTypeSchema.
                    if (relation != null && relation.SchemaName == function.ReturnTypeSchema && relation.Name == function.ReturnType)
                    {
                        startNodes.Add(i);
                    }
                    continue;
                }

                if (stType == StatementType.CreateCompositeType ||
                    stType == StatementType.CreateDomain ||
                    stType == StatementType.CreateEnum ||
                    stType == StatementType.CreateRange)
                {
                    var typeObj = changeObj.Comparison.XObject ?? changeObj.Comparison.YObject;
                    // Only the name is checked, so a type of the same name in any schema matches.
                    if (typeObj != null && referencedTypeNames.Contains(typeObj.Name))
                    {
                        startNodes.Add(i);
                    }
                }
            }
        }

        return startNodes;
    }

    /// <summary>
    /// Strips array markers ([]) and schema prefixes from a type string
    /// so that only the bare type name remains.
    /// E.g. "myschema.my_type[]" or "my_type" both become "my_type".
    /// </summary>
    private static string StripType(string t)
    {
        if (string.IsNullOrWhiteSpace(t)) return t;
        var s = t.Trim();
        // Strip [] suffix (e.g. "text[]", "integer[3]")
        var bracketIdx = s.IndexOf('[');
        if (bracketIdx >= 0) s = s[..bracketIdx];
        // Strip schema prefix (e.g. "myschema.my_type" → "my_type")
        var dotIdx = s.LastIndexOf('.');
        if (dotIdx >= 0) s = s[(dotIdx + 1)..];
        // Quotes are stripped after the bracket and schema cuts, so "\"s\".\"t\"[]" becomes t.
        return s.Trim().Trim('"');
    }
}
