/*
 * For a CREATE composite type, domain or range, gathers the types it refers to as schema and name
 * pairs. It returns the indices of create changes for composite types, domains, enums or ranges
 * that define one of them. Composite types contribute each column's type, domains their DataType
 * and ranges their SubType. Names are normalised by BaseTypeName and compared ordinally, and a
 * null reference schema matches any schema.
 */
using DatabaseObjects;
using Scripting;
using System.Collections.Generic;
using System.Linq;

namespace ScriptPlanning;

public class TypeToTypeCreateDependenciesCalculator : IEdgeCalculator
{
    public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
    {
        var startNodes = new List<int>();
        var stmt = scriptChange.Statement.StatementType;
        var refObj = scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject;

        // Each entry is a referenced schema and a bare type name. The schema is null for an
        // unqualified range subtype.
        var refRefs = new List<(string RefSchema, string RefName)>();

        if (stmt == StatementType.CreateCompositeType && refObj is ICompositeType ct && ct.Columns != null)
        {
            foreach (var col in ct.Columns)
                refRefs.Add((col.DataTypeSchema, BaseTypeName(col.DataType, col.IsArray)));
        }
        else if (stmt == StatementType.CreateDomain && refObj is IDomain dm)
        {
            refRefs.Add((dm.DataTypeSchema, BaseTypeName(dm.DataType, false)));
        }
        else if (stmt == StatementType.CreateRange && refObj is IRange rg)
        {
            var st = rg.SubType;
            if (string.IsNullOrWhiteSpace(st)) return startNodes;
            // The subtype is split at its last dot: "public.mood" gives schema public and name
            // mood, while "mood" alone gives a null schema.
            var lastDot = st.LastIndexOf('.');
            if (lastDot >= 0)
                refRefs.Add((st.Substring(0, lastDot), BaseTypeName(st.Substring(lastDot + 1), false)));
            else
                refRefs.Add((null, BaseTypeName(st, false)));
        }
        else return startNodes;

        foreach (var i in typeIndex.OfAny(
            StatementType.CreateCompositeType,
            StatementType.CreateDomain,
            StatementType.CreateEnum,
            StatementType.CreateRange))
        {
            var otherSt = allChanges[i].Statement.StatementType;
            if (otherSt == StatementType.CreateCompositeType ||
                otherSt == StatementType.CreateDomain ||
                otherSt == StatementType.CreateEnum ||
                otherSt == StatementType.CreateRange)
            {
                var other = allChanges[i].Comparison.XObject ?? allChanges[i].Comparison.YObject;
                if (other == null) continue;
                // A candidate is added once however many references it satisfies, because Any
                // stops at the first match.
                if (refRefs.Any(r => NamesMatch(r.RefSchema, r.RefName, other.SchemaName, other.Name)))
                    startNodes.Add(i);
            }
        }

        return startNodes;
    }

    /// <summary>
    /// Trims, drops a leading underscore for arrays, cuts at the first '[' and strips quotes. For
    /// an array column, "_mood" becomes mood, and "mood[]" becomes mood in either case.
    /// </summary>
    private static string BaseTypeName(string dataType, bool isArray)
    {
        if (string.IsNullOrWhiteSpace(dataType)) return dataType;
        var name = dataType.Trim();
        if (isArray && name.StartsWith("_")) name = name.Substring(1);
        var bracketIdx = name.IndexOf('[');
        if (bracketIdx >= 0) name = name.Substring(0, bracketIdx);
        return name.Trim().Trim('"');
    }

    /// <summary>
    /// Names must be equal ordinally. The schema is compared only when the reference has one, so
    /// (null, "mood") and ("", "mood") match mood in any schema.
    /// </summary>
    private static bool NamesMatch(string refSchema, string refName, string otherSchema, string otherName)
    {
        if (!string.Equals(refName, otherName, System.StringComparison.Ordinal))
            return false;
        return string.IsNullOrEmpty(refSchema) ||
               string.Equals(refSchema, otherSchema, System.StringComparison.Ordinal);
    }
}
