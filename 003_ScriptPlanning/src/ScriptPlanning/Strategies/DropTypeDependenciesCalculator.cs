/*
 * For a drop of an enum, type, domain or range, finds other drops that still use that type. These
 * are tables and composite types with a column of it, domains based on it, ranges whose subtype is
 * it, and plain or materialized views whose query text contains its name as a whole word. Their
 * indices are returned as start nodes for the type's drop. Type names are normalised by
 * BaseTypeName before comparison, and view matches ignore the schema.
 */
using DatabaseObjects;
using Scripting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScriptPlanning;

public class DropTypeDependenciesCalculator : IEdgeCalculator
{
    public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
    {
        var startNodes = new List<int>();
        var stmt = scriptChange.Statement.StatementType;

        if (stmt != StatementType.DropEnum && stmt != StatementType.DropType &&
            stmt != StatementType.DropDomain && stmt != StatementType.DropRange)
        {
            return startNodes;
        }

        // Only SchemaName and Name are read from the dropped type, so no cast is needed here. A
        // change with neither side set has no start nodes.
        var typeObj = scriptChange.Comparison.YObject ?? scriptChange.Comparison.XObject;
        if (typeObj == null) return startNodes;

        var typeSchema = typeObj.SchemaName;
        var typeName = typeObj.Name;

        foreach (var i in typeIndex.OfAny(
            StatementType.DropTable,
            StatementType.DropType,
            StatementType.DropDomain,
            StatementType.DropRange,
            StatementType.DropView,
            StatementType.DropMaterializedView))
        {
            // The change itself can appear among the candidates, for example a DROP TYPE, so it is
            // skipped to avoid listing itself.
            if (ReferenceEquals(allChanges[i], scriptChange)) continue;

            var otherStmt = allChanges[i].Statement.StatementType;

            if (otherStmt == StatementType.DropTable)
            {
                var table = (allChanges[i].Comparison.YObject ?? allChanges[i].Comparison.XObject) as ITable;
                // A table matches if any one of its columns uses the type. A failed cast or a null
                // column list skips the table.
                if (table?.Columns != null && table.Columns.Any(c => ColumnUsesType(c, typeSchema, typeName)))
                {
                    startNodes.Add(i);
                }
            }
            else if (otherStmt == StatementType.DropType)
            {
                var other = (allChanges[i].Comparison.YObject ?? allChanges[i].Comparison.XObject) as ICompositeType;
                if (other?.Columns != null && other.Columns.Any(c => ColumnUsesType(c, typeSchema, typeName)))
                {
                    startNodes.Add(i);
                }
            }
            else if (otherStmt == StatementType.DropDomain)
            {
                var other = (allChanges[i].Comparison.YObject ?? allChanges[i].Comparison.XObject) as IDomain;
                // Domains pass isArray as false, so a leading underscore is kept. A domain over
                // "_mood" does not match a type named mood, but one over "mood[]" does, because
                // the bracket is cut.
                if (other != null && other.DataTypeSchema == typeSchema && BaseTypeName(other.DataType, false) == typeName)
                {
                    startNodes.Add(i);
                }
            }
            else if (otherStmt == StatementType.DropRange)
            {
                var other = (allChanges[i].Comparison.YObject ?? allChanges[i].Comparison.XObject) as IRange;
                // Range subtypes match on the bare name only, because SubTypeMatches cuts off any
                // schema prefix and never compares it.
                if (other != null && SubTypeMatches(other.SubType, typeSchema, typeName))
                {
                    startNodes.Add(i);
                }
            }
            else if (otherStmt == StatementType.DropView)
            {
                var other = (allChanges[i].Comparison.YObject ?? allChanges[i].Comparison.XObject) as IView;
                if (other != null)
                {
                    // RawQuery is preferred, and Query is used only when RawQuery is null.
                    var queryText = other.RawQuery ?? other.Query;
                    if (QueryRefersToType(queryText, typeName))
                    {
                        startNodes.Add(i);
                    }
                }
            }
            else if (otherStmt == StatementType.DropMaterializedView)
            {
                var other = (allChanges[i].Comparison.YObject ?? allChanges[i].Comparison.XObject) as IMaterializedView;
                if (other != null)
                {
                    var queryText = other.RawQuery ?? other.Query;
                    if (QueryRefersToType(queryText, typeName))
                    {
                        startNodes.Add(i);
                    }
                }
            }
        }

        return startNodes;
    }

    private static bool ColumnUsesType(IColumn c, string typeSchema, string typeName)
    {
        // The column's DataTypeSchema must equal the type's schema, and its normalised DataType
        // must equal the type's name, with array handling driven by IsArray.
        return c.DataTypeSchema == typeSchema && BaseTypeName(c.DataType, c.IsArray) == typeName;
    }

    private static bool QueryRefersToType(string query, string typeName)
    {
        // A blank query or a blank type name never matches. Otherwise WholeWordMatch decides on
        // the bare type name, and the schema plays no part.
        return !string.IsNullOrWhiteSpace(query) && !string.IsNullOrWhiteSpace(typeName) &&
            DependencyRegexCache.WholeWordMatch(query, typeName);
    }

    private static bool SubTypeMatches(string subType, string typeSchema, string typeName)
    {
        if (string.IsNullOrWhiteSpace(subType)) { return false; }
        // The subtype is split at the last dot: "public.mood" yields "mood", while "mood" with no
        // dot is used as it is.
        var lastDot = subType.LastIndexOf('.');
        string name;
        if (lastDot >= 0)
        {
            name = subType.Substring(lastDot + 1);
        }
        else
        {
            name = subType;
        }
        return BaseTypeName(name, false) == typeName;
    }

    /// <summary>
    /// Trims the string, drops a leading underscore only for arrays, cuts everything from the first
    /// '[' and strips double quotes. For example, " _mood[] " with isArray true becomes "mood", and
    /// "\"Mood\"" becomes "Mood". Blank input is returned unchanged, including null.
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
}
