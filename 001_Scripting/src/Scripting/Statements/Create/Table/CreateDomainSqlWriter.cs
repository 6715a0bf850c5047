/*
 * Writes CREATE DOMAIN as plain text, one list entry per output line, joined with the platform
 * newline. The order is: the type line, an optional COLLATE line, the constraints, then optional
 * ALTER OWNER, GRANT and COMMENT statements. Null options mean defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table;

public static class CreateDomainSqlWriter
{
    public static string Write(IDomain d, ScriptingOptions? options)
    {
        if (options == null)
        {
            options = new ScriptingOptions();
        }
        var sql = new List<string>();
        var line = "CREATE DOMAIN " + NameUtils.GetName(d) + " AS " +
                      NameUtils.GetDatatypeName(new DatabaseObjectName { Name = d.DataType, SchemaName = d.DataTypeSchema });
        // Size modifiers apply only to non-array domains; MaxLength is checked before precision,
        // and -1 means unset. MaxLength 20 gives ( 20 ), Precision 10 with Scale 2 gives ( 10 , 2
        // ), and NumDimensions 2 gives [ ] [ ].
        if (d.NumDimensions == 0 && d.MaxLength != -1)
        {
            line += " ( " + d.MaxLength + " )";
        }
        else if (d.NumDimensions == 0 && d.Precision != -1)
        {
            line += " ( " + d.Precision + " , " + d.Scale + " )";
        }
        else if (d.NumDimensions > 0)
        {
            for (var i = 0; i < d.NumDimensions; i++)
            {
                line += " [ ]";
            }
        }
        sql.Add(line);
        if (!string.IsNullOrWhiteSpace(d.Collation))
        {
            sql.Add("    COLLATE " + d.Collation);
        }
        var optsLine = "";
        if (!string.IsNullOrWhiteSpace(d.Default))
        {
            optsLine += " DEFAULT " + d.Default;
        }
        if (!d.AllowsNull)
        {
            optsLine += " NOT NULL";
        }
        // DEFAULT and NOT NULL go on the last line written so far: the COLLATE line if there is
        // one, otherwise the type line.
        if (optsLine.Length > 0)
        {
            sql[^1] += optsLine;
        }
        foreach (var cc in d.CheckConstraints ?? new List<ICheckConstraint>())
        {
            // A null expression counts as empty. CHECK (a > 0) is kept as it is, (a > 0) becomes
            // CHECK (a > 0), and a > 0 becomes CHECK ( a > 0 ).
            var trimmed = (cc.Expression ?? "").Trim();
            string text;
            if (trimmed.StartsWith("CHECK"))
            {
                text = trimmed;  // Keep original, possibly multiline, format
            }
            else if (trimmed.StartsWith("("))
            {
                text = "CHECK " + trimmed;
            }
            else
            {
                text = "CHECK ( " + trimmed + " )";
            }
            sql.Add("    CONSTRAINT " + NameUtils.GetName(cc.Name) + " " + text);
        }
        // The semicolon ends whichever line is last, which is the final constraint when there is
        // one.
        sql[^1] += ";";
        if (!options.IgnoreOwner)
        {
            sql.Add("");
            sql.Add("ALTER DOMAIN " + NameUtils.GetName(d) + " OWNER TO " + d.Owner + ";");
        }
        if (!options.IgnorePrivileges)
        {
            foreach (var acl in d.Privileges ?? new List<ObjectAcl>())
            {
                // Writes one GRANT per ACL entry, with that entry's privilege names joined by
                // commas.
                sql.Add("GRANT " + string.Join(",", acl.Privileges.Select(p => p.Name)) + " ON DOMAIN " +
                        NameUtils.GetName(d) + " TO " + NameUtils.GetName(acl.Grantee) + " ;");
            }
        }
        if (!string.IsNullOrWhiteSpace(d.Comment))
        {
            // Single quotes in the comment are doubled so the string literal stays closed.
            sql.Add("COMMENT ON DOMAIN " + NameUtils.GetName(d) + " IS '" + d.Comment.Replace("'", "''") + "' ;");
        }
        return string.Join(Environment.NewLine, sql);
    }
}
