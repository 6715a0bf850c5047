/*
 * Wraps prebuilt column clauses into one multi-line ALTER TABLE statement for the column-alter
 * writers.
 */
using System;
using System.Collections.Generic;
using DatabaseObjects;

namespace Scripting.Statements.Alter.Table;

static internal class AlterColumnWriter
{
    public static string? Write(string schema, string name, IList<string>? clauses)
    {
        // Null or empty input yields null, so callers can pass an absent change list straight
        // through.
        if (clauses is null || clauses.Count == 0) return null;
        var ss = new List<string>
        {
            "ALTER TABLE " + NameUtils.GetName(schema, name)
        };
        for (var i = 0; i < clauses.Count; ++i)
        {
            // Every clause but the last ends in " ,"; the last closes the statement with a
            // semicolon.
            var suffix = i < clauses.Count - 1 ? " ," : ";";
            ss.Add("    " + clauses[i] + suffix);
        }

        return string.Join(Environment.NewLine, ss);
    }
}
