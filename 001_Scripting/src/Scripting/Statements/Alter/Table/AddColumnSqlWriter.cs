/*
 * Builds an ALTER TABLE statement that adds the given columns, then appends a separate COMMENT ON
 * COLUMN statement for every column whose comment is not blank. Null or empty input yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;
using Scripting.Statements.Create.Table;

namespace Scripting.Statements.Alter.Table;

public static class AddColumnSqlWriter
{
    public static string? Write(string schema, string name, IList<IColumn>? cols)
    {
        if (cols is null || cols.Count == 0) return null;
        var clauses = new List<string>
        {
            "ALTER TABLE " + NameUtils.GetName(schema, name)
        };
        // Each column gets its own ADD COLUMN line; every line but the last ends in a comma, and
        // the last ends the statement with a semicolon.
        for (var i = 0; i < cols.Count; ++i)
            clauses.Add("    ADD COLUMN " + CreateTableSqlWriter.WriteColumn(cols[i], true, ", ") +
                        (i < cols.Count - 1 ? "," : ";"));
        // Each comment statement is preceded by a blank line, and single quotes are doubled so the
        // text stays inside the quoted literal, e.g. it's becomes it''s.
        foreach (var col in cols.Where(c => !string.IsNullOrWhiteSpace(c.Comment)))
        {
            clauses.Add("");
            clauses.Add("COMMENT ON COLUMN " + schema.GetName() + "." + name.GetName() + "." + col.Name.GetName() +
                        " IS '" + col.Comment.Replace("'", "''") + "' ;");
        }

        return string.Join(Environment.NewLine, clauses);
    }
}
