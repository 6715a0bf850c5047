/*
 * Renders an enum as CREATE TYPE ... AS ENUM with its labels on one parenthesised line. An
 * optional COMMENT ON TYPE follows and then, unless IgnoreOwner is set, an ALTER TYPE ... OWNER TO
 * statement, each after a blank line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table
{
    public static class CreateEnumSqlWriter
    {
        public static string Write(IEnum e, ScriptingOptions options)
        {
            if (options == null) options = new ScriptingOptions();

            // Labels are single-quoted with inner quotes doubled and joined by " , ", so labels a
            // and it's give ( 'a' , 'it''s' ); a null label name becomes ''.
            List<string> lines = new List<string>
            {
                "CREATE TYPE " + NameUtils.GetName(e) + " AS ENUM",
                "    ( " + string.Join(" , ", e.Labels.Select(l => "'" + l.Name?.Replace("'", "''") + "'")) + " );"
            };

            if (!string.IsNullOrWhiteSpace(e.Comment))
            {
                lines.Add("");
                lines.Add("COMMENT ON TYPE " + NameUtils.GetName(e) + " IS '" + e.Comment.Replace("'", "''") + "' ;");
            }

            if (!options.IgnoreOwner)
            {
                lines.Add("");
                lines.Add("ALTER TYPE " + NameUtils.GetName(e) + " OWNER TO " + e.Owner + ";");
            }

            return String.Join(Environment.NewLine, lines);
        }
    }
}
