using System;
using System.Collections.Generic;
using DatabaseObjects;

namespace Scripting.Statements.Alter.Table;

public static class DropColumnSqlWriter
{
    public static string? Write(string schema, string name, IList<IColumn>? cols)
    {
        if (cols is null || cols.Count == 0) return null;
        var clauses = new List<string>
        {
            "ALTER TABLE " + NameUtils.GetName(schema, name)
        };
        for (var i = 0; i < cols.Count; ++i) clauses.Add("    DROP COLUMN " + cols[i].Name.GetName() + (i < cols.Count - 1 ? "," : ";"));
        return string.Join(Environment.NewLine, clauses);
    }
}
