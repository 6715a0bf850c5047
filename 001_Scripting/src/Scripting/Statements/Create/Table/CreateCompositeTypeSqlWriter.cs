/*
 * Renders a composite type as a CREATE TYPE ... AS ( ... ); script with one column per indented
 * line. An optional owner and comment section follows, separated by a blank line. Write builds the
 * lines in a list and joins them with the platform newline. ColumnType supplies each column's type
 * text and collapses array columns to a base type plus a single [] suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table
{
    public static class CreateCompositeTypeSqlWriter
    {
        public static string Write(ICompositeType t, ScriptingOptions options)
        {
            // A null options object is replaced by defaults so the IgnoreOwner check below can
            // read it.
            if (options == null) options = new ScriptingOptions();

            List<string> lines = new List<string>
            {
                "CREATE TYPE " + NameUtils.GetName(t) + " AS",
                "("
            };

            var cols = t.Columns ?? new List<IColumn>();
            for (int i = 0; i < cols.Count; i++)
            {
                // Every column except the last gets a trailing comma, so with two columns only the
                // first column line ends in a comma.
                string line = "    " + NameUtils.GetName(cols[i]) + " " + ColumnType(cols[i]) + (i < cols.Count - 1 ? "," : "");
                lines.Add(line);
            }

            lines.Add(")");
            // The semicolon is appended to the closing parenthesis line, so the statement ends
            // with );.
            lines[lines.Count - 1] += ";";

            if (!options.IgnoreOwner)
            {
                lines.Add("");
                string ownerLine = "ALTER TYPE " + NameUtils.GetName(t) + " OWNER TO " + t.Owner + ";";
                // When the owner is scripted, COMMENT ON goes on the same line as ALTER TYPE;
                // single quotes in the comment are doubled.
                if (!string.IsNullOrWhiteSpace(t.Comment))
                    ownerLine += " COMMENT ON TYPE " + NameUtils.GetName(t) + " IS '" + t.Comment.Replace("'", "''") + "' ;";
                lines.Add(ownerLine);
            }
            else if (!string.IsNullOrWhiteSpace(t.Comment))
            {
                lines.Add("");
                lines.Add("COMMENT ON TYPE " + NameUtils.GetName(t) + " IS '" + t.Comment.Replace("'", "''") + "' ;");
            }

            return String.Join(Environment.NewLine, lines);
        }

        private static string ColumnType(IColumn col)
        {
            if (col.IsArray || col.NumDimensions > 0)
            {
                string baseType = col.DataType;
                // Both the leading underscore form and the trailing [] form are stripped, so
                // "_int4" and "int4[]" both give base name "int4" before one [] suffix is added,
                // whatever NumDimensions is.
                if (baseType.StartsWith("_")) baseType = baseType.Substring(1);
                if (baseType.EndsWith("[]")) baseType = baseType.Substring(0, baseType.Length - 2);
                string arrayDims = "[]";
                return NameUtils.GetDatatypeName(new DatabaseObjectName { Name = baseType, SchemaName = col.DataTypeSchema }) + arrayDims;
            }
            return NameUtils.GetDatatypeName(new DatabaseObjectName { Name = col.DataType, SchemaName = col.DataTypeSchema });
        }
    }
}
