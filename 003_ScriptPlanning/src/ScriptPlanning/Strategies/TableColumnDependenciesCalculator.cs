/*
 * Finds the script changes that a table creation depends on through its column types. For a
 * CreateTable change, each column whose type schema is not pg_catalog is checked against the
 * composite type, domain, enum and range creations listed in the dependency index. The positions
 * of matching changes in allChanges are returned as start nodes. Any other statement type yields
 * an empty list.
 */
using System.Collections.Generic;
using DatabaseObjects;
using Scripting;

namespace ScriptPlanning;

/// <summary>
/// HelperClass to get Dependencies for Table changes.
/// </summary>
public class TableColumnDependenciesCalculator : IEdgeCalculator
{
    public List<int> GetStartNodes(ScriptChange scriptChange, List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
    {
        var scriptStatement = scriptChange.Statement;
        var startNodes = new List<int>();
        if (scriptStatement.StatementType == StatementType.CreateTable)
        {
            // The table is taken from XObject when present, otherwise from YObject.
            var tableObj = (scriptChange.Comparison.XObject ?? scriptChange.Comparison.YObject) as ITable;

            foreach (var column in tableObj.Columns)
            {
                // Columns typed from pg_catalog are skipped, so built-in types produce no
                // dependency.
                if (column.DataTypeSchema == "pg_catalog")
                    continue;
                // Indices come from typeIndex and point into allChanges. A type used by several
                // columns adds its index once per column, so the list can hold duplicates.
                foreach (var i in typeIndex.OfAny(
                             StatementType.CreateCompositeType,
                             StatementType.CreateDomain,
                             StatementType.CreateEnum,
                             StatementType.CreateRange))
                {
                    var changeObj = allChanges[i];
                    if (changeObj.Statement.StatementType == StatementType.CreateCompositeType)
                    {
                        var typeObj = (changeObj.Comparison.XObject ?? changeObj.Comparison.YObject) as ICompositeType;

                        // Both schema and name must match. The four branches differ only in the
                        // interface the object is cast to.
                        if (typeObj.SchemaName == column.DataTypeSchema && IsSameType(typeObj.Name, column.DataType))
                        {
                            startNodes.Add(i);
                        }
                    }
                    else if (changeObj.Statement.StatementType == StatementType.CreateDomain)
                    {
                        var typeObj = (changeObj.Comparison.XObject ?? changeObj.Comparison.YObject) as IDomain;

                        if (typeObj.SchemaName == column.DataTypeSchema && IsSameType(typeObj.Name, column.DataType))
                        {
                            startNodes.Add(i);
                        }
                    }
                    else if (changeObj.Statement.StatementType == StatementType.CreateEnum)
                    {
                        var typeObj = (changeObj.Comparison.XObject ?? changeObj.Comparison.YObject) as IEnum;

                        if (typeObj.SchemaName == column.DataTypeSchema && IsSameType(typeObj.Name, column.DataType))
                        {
                            startNodes.Add(i);
                        }
                    }
                    else if (changeObj.Statement.StatementType == StatementType.CreateRange)
                    {
                        var typeObj = (changeObj.Comparison.XObject ?? changeObj.Comparison.YObject) as IRange;

                        if (typeObj.SchemaName == column.DataTypeSchema && IsSameType(typeObj.Name, column.DataType))
                        {
                            startNodes.Add(i);
                        }
                    }
                }
            }
        }
        return startNodes;
    }

    private static bool IsSameType(string typeName, string dataType)
    {
        // Matches the plain name and two array spellings. For typeName "mood", the dataType values
        // "mood", "_mood" and "mood[]" all match, while "moods" does not.
        return dataType == typeName || dataType == "_" + typeName || dataType == typeName + "[]";
    }
}
