/*
 * Writes one multi-line ALTER TABLE statement with a DROP COLUMN line per listed column, with
 * commas after all but the last line and a semicolon on the last; null or empty input yields null.
 */
using System;
using System.Collections.Generic;
using DatabaseObjects;

namespace Scripting.Statements.Alter.Table;

public static class DropColumnSqlWriter
{
    public static string? Write(string schemaName, string tableName, IList<IColumn>? columns)
    {
        if (columns is null || columns.Count == 0) return null;
        var clauses = new List<string>
        {
            "ALTER TABLE " + NameUtils.GetName(schemaName, tableName)
        };
        for (var i = 0; i < columns.Count; ++i) clauses.Add("    DROP COLUMN " + columns[i].Name.GetName() + (i < columns.Count - 1 ? "," : ";"));
        return string.Join(Environment.NewLine, clauses);
    }
}
