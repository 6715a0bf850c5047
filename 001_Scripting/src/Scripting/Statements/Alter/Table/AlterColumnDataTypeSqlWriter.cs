/*
 * Writes one multi-line ALTER TABLE statement that changes the data type of each listed column,
 * adding a USING cast so existing values are converted to the new type. Null or empty input yields
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.Statements.Create.Table;
using Scripting.Statements.Create.Table.Builders.TableDefinition;

namespace Scripting.Statements.Alter.Table;

public static class AlterColumnDataTypeSqlWriter
{
    public static string? Write(string schema, string name, IList<ColumnDataTypeDifference>? cols)
    {
        if (cols is null || cols.Count == 0) return null;

        // A single DataTypeBuilder serves every column in the loop.
        var dataTypeBuilder = new DataTypeBuilder();
        var ss = new List<string>
        {
            "ALTER TABLE " + NameUtils.GetName(schema, name)
        };
        for (var i = 0; i < cols.Count; ++i)
        {
            var colText = cols[i].Name.GetName();
            // The clause reads ALTER COLUMN col SET DATA TYPE type USING col::typename, where the
            // type text comes from CreateTableSqlWriter and the cast target from DataTypeBuilder.
            var colClause = "ALTER COLUMN " + colText + " SET DATA TYPE " +
                    CreateTableSqlWriter.ColumnType(cols[i].ColumnToAlter, true, " , ") + " USING " +
                    colText + "::" + dataTypeBuilder.GetDataTypeName(cols[i].ColumnToAlter);
            // Lines end in " ," except the last, which ends the statement with a semicolon.
            ss.Add("    " + colClause + (i < cols.Count - 1 ? " ," : ";"));
        }

        return string.Join(Environment.NewLine, ss);
    }
}
