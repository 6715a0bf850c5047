/*
 * Builds the script that turns existing columns into sequence-backed serial columns, one block of
 * statements per column, returned as a single string joined with the platform newline.
 */
using System.Collections.Generic;
using DatabaseObjects;
using Utils;

namespace Scripting.Statements.Alter.Table;

/// <summary>
/// SERIAL deltas are a CREATE SEQUENCE plus column default, NOT NULL and sequence ownership per serial column.
/// </summary>
public static class AlterColumnSerialSqlWriter
{
    public static string Write(string schema, string name, IList<IColumn> cols)
    {
        // Null or empty input yields null rather than an empty string.
        if (cols == null || cols.Count == 0)
        {
            return null;
        }
        var lines = new List<string>();
        for (var i = 0; i < cols.Count; i++)
        {
            // A blank line separates each column's block from the one before it, so two columns
            // give five lines, a blank line, then five more.
            if (i > 0)
            {
                lines.Add("");
            }
            var c = cols[i];
            var seq = NameUtils.GetName(schema, name + "_" + c.Name + "_seq");
            var colName = NameUtils.GetName(c.Name);
            lines.Add("CREATE SEQUENCE " + seq + " ;");
            lines.Add("ALTER TABLE " + NameUtils.GetName(schema, name));
            lines.Add("ALTER COLUMN " + colName + " SET DEFAULT nextval('" + seq + "') ,");
            lines.Add("ALTER COLUMN " + colName + " SET NOT NULL ;");
            lines.Add("ALTER SEQUENCE " + seq + " OWNED BY " + NameUtils.GetName(schema, name) + "." + colName + " ;");
        }
        return string.Join(System.Environment.NewLine, lines);
    }
}
