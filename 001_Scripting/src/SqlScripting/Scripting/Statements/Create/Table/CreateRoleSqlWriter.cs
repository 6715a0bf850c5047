/*
 * Writes a CREATE ROLE script directly as text instead of going through clause builders. It
 * collects the role's attribute keywords into a list and puts each one on its own indented line
 * after the header. A semicolon is added to the last line, then optional GRANT and COMMENT ON
 * statements follow. All lines are joined with Environment.NewLine.
 */
using DatabaseObjects;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Scripting.Statements.Create.Table
{
    public static class CreateRoleSqlWriter
    {
        public static string Write(IRole r)
        {
            List<string> properties = new List<string>();
            if (r.IsSuperUser)
            {
                properties.Add("SUPERUSER");
            }
            if (r.CanCreateDb)
            {
                properties.Add("CREATEDB");
            }
            if (r.CanCreateRole)
            {
                properties.Add("CREATEROLE");
            }
            // Inherit is written only in its negative form, so a role that inherits adds no line.
            if (!r.Inherit)
            {
                properties.Add("NOINHERIT");
            }
            if (r.CanLogin)
            {
                properties.Add("LOGIN");
            }
            if (r.IsReplicationRole)
            {
                properties.Add("REPLICATION");
            }
            if (r.ByPassesRowLevelSecurity)
            {
                properties.Add("BYPASSRLS");
            }
            // A limit of -1 is left out. Any other value is written as-is; for example, 5 gives
            // CONNECTION LIMIT 5.
            if (r.ConnectionLimit != -1)
            {
                properties.Add("CONNECTION LIMIT " + r.ConnectionLimit);
            }
            // A null or empty password is written as PASSWORD NULL. A non-empty password adds no
            // line here.
            if (string.IsNullOrEmpty(r.Password))
            {
                properties.Add("PASSWORD NULL");
            }

            if (!string.IsNullOrEmpty(r.ValidUntil))
            {
                // Single quotes are doubled so the value stays inside the literal. For example,
                // 2030's becomes '2030''s'.
                properties.Add("VALID UNTIL '" + r.ValidUntil.Replace("'", "''") + "'");
            }

            List<string> sqlStatements = new List<string>();

            // Create role
            sqlStatements.Add("CREATE ROLE " + NameUtils.GetName(r) + " WITH");
            foreach (string property in properties)
            {
                sqlStatements.Add("    " + property);
            }
            // The header line is always in the list, so the last index is valid even when no
            // property was collected.
            sqlStatements[sqlStatements.Count - 1] = sqlStatements[sqlStatements.Count - 1] + ";";

            if (r.Members != null && r.Members.Count > 0)
            {
                // The role name goes through NameUtils.GetName, while member names are joined with
                // ", " exactly as they are stored.
                sqlStatements.Add("GRANT " + NameUtils.GetName(r.Name) + " TO " + string.Join(", ", r.Members.Select(m => m.Name)) + ";");
            }

            if (!string.IsNullOrWhiteSpace(r.Comment))
            {
                // The comment text has its single quotes doubled in the same way as VALID UNTIL.
                sqlStatements.Add("COMMENT ON ROLE " + NameUtils.GetName(r) + " IS '" + r.Comment.Replace("'", "''") + "' ;");
            }

            return string.Join(Environment.NewLine, sqlStatements);
        }
    }
}
