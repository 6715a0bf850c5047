/*
 * Shared assembly step for the constraint writers: wraps prebuilt constraint clauses into one
 * multi-line ALTER TABLE statement, and joins column names for constraint column lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;

namespace Scripting.Statements.Alter.Table;

static internal class AddConstraintWriter
{
    public static string? Write(string schema, string name, IList<string>? constraintClauses)
    {
        if (constraintClauses is null || constraintClauses.Count == 0) return null;
        var clauses = new List<string>
        {
            "ALTER TABLE " + NameUtils.GetName(schema, name)
        };
        // Two clauses give three lines: the ALTER TABLE header, an ADD line ending in a comma, and
        // an ADD line ending in a semicolon.
        for (var i = 0; i < constraintClauses.Count; ++i)
            clauses.Add("    ADD " + constraintClauses[i] + (i < constraintClauses.Count - 1 ? "," : ";"));
        return string.Join(Environment.NewLine, clauses);
    }

    /// <summary>
    /// Names are formatted through GetName and separated by a comma and a space.
    /// </summary>
    public static string Cols(IEnumerable<IColumnName> cols) =>
        string.Join(", ", cols.Select(c => c.Name.GetName()));
}
