/*
 * Writes a single-line ALTER TABLE statement that sets each listed column to its data type with a
 * new maximum length, with clauses separated by " , " and ended by one semicolon. Null or empty
 * input yields null.
 */
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;
using Scripting.Differences.Interfaces;

namespace Scripting.Statements.Alter.Table;

public static class AlterColumnMaxLengthSqlWriter
{
    public static string? Write(string schema, string name, IList<ColumnDataTypeMaxLengthDifference>? cols)
    {
        if (cols is null || cols.Count == 0) return null;

        var colClauses = cols.Select(c =>
        {
            var clause = "ALTER COLUMN " + c.Name.GetName() + " SET DATA TYPE " + NameUtils.GetDatatypeName(
                new DatabaseObjectName { Name = c.DataType, SchemaName = c.DataTypeSchema });
            // The length is added only when it is above 1: a new maximum of 50 gives ( 50 ), while
            // 1 or less leaves the bare type.
            if (c.NewMaxLength > 1) clause += " ( " + c.NewMaxLength + " )";

            return clause;
        });
        return "ALTER TABLE " + NameUtils.GetName(schema, name) + " " + string.Join(" , ", colClauses) + ";";
    }
}
