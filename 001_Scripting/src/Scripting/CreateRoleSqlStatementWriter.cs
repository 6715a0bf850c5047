/*
 * Builds a CREATE ROLE statement for a role in a SqlBuffer, then adds an optional COMMENT ON ROLE
 * and one GRANT statement per role member. The override writes in a fixed order: the role name
 * (quoted when NameUtils requires it), an indented WITH line of options, then a semicolon on
 * whatever line came last. The comment and grants follow as separate statements. String values in
 * literals have their single quotes doubled.
 */
using System.Collections.Generic;

using DatabaseObjects;

namespace Scripting
{
    public class CreateRoleSqlStatementWriter : SqlStatementWriter<IRole, RoleOptions>
    {
        protected override void WriteSqlStatementInternal(IRole role, SqlBuffer sqlBuffer, RoleOptions scriptingOptions)
        {
            string roleName = NameUtils.GetName(role);

            sqlBuffer.AddLine($"CREATE ROLE {roleName}");

            AddOptions(role, sqlBuffer);

            // The semicolon goes on the last line written, which is the WITH line when options
            // exist, so the statement ends after its options.
            sqlBuffer.AppendCharToLastLine(';');

            // The comment and grants are written after the terminating semicolon, so each becomes
            // its own statement.
            AddComment(roleName, role, sqlBuffer);

            AddRoleMembers(roleName, role.Members, sqlBuffer);
        }

        private void AddComment(string roleName, IRole role, SqlBuffer sqlBuffer)
        {
            if (!string.IsNullOrWhiteSpace(role.Comment))
            {
                sqlBuffer.AddLine($"COMMENT ON ROLE {roleName} IS '{EscapeLiteral(role.Comment)}';");
            }
        }

        private void AddOptions(IRole role, SqlBuffer sqlBuffer)
        {
            var options = GetRoleOptions(role);

            if (options.Count > 0)
            {
                string optionString = string.Join(' ', options);
                sqlBuffer.AddLineIndented($"{KeyWords.WITH.DisplayName} {optionString}");
            }
        }

        private void AddRoleMembers(string roleName, List<RoleMember> roleMembers, SqlBuffer sqlBuffer)
        {
            // A null member list gives null > 0, which is false, so nothing is written.
            if (roleMembers?.Count > 0)
            {
                foreach (var roleMember in roleMembers)
                {
                    sqlBuffer.AddLine($"GRANT {roleName} TO {roleMember.Member}");
                    if (roleMember.AdminOption)
                    {
                        sqlBuffer.AddLineIndented($"WITH ADMIN OPTION");
                    }
                    if (!string.IsNullOrWhiteSpace(roleMember.Grantor))
                    {
                        sqlBuffer.AddLineIndented($"GRANTED BY {roleMember.Grantor}");
                    }
                    // This ends each GRANT after its optional ADMIN OPTION and GRANTED BY lines.
                    sqlBuffer.AppendCharToLastLine(';');
                }
            }
        }

        private List<string> GetRoleOptions(IRole role)
        {
            List<string> opts = new();

            if (role.IsSuperUser)
            {
                opts.Add(KeyWords.SUPERUSER.DisplayName);
            }

            if (role.CanCreateDb)
            {
                opts.Add(KeyWords.CREATEDB.DisplayName);
            }

            if (role.CanCreateRole)
            {
                opts.Add(KeyWords.CREATEROLE.DisplayName);
            }

            // Inheritance is always stated, either INHERIT or NOINHERIT, so the returned list is
            // never empty.
            if (role.Inherit)
            {
                opts.Add(KeyWords.INHERIT.DisplayName);
            }
            else
            {
                opts.Add("NOINHERIT");
            }

            if (role.CanLogin)
            {
                opts.Add(KeyWords.LOGIN.DisplayName);
            }

            if (role.IsReplicationRole)
            {
                opts.Add(KeyWords.REPLICATION.DisplayName);
            }

            // A limit of -1 (PostgreSQL's "no limit") is left out. For example, a limit of 5 adds
            // "CONNECTION LIMIT 5".
            if (role.ConnectionLimit != -1)
            {
                opts.Add($"CONNECTION LIMIT {role.ConnectionLimit}");
            }

            if (role.ByPassesRowLevelSecurity)
            {
                opts.Add(KeyWords.BYPASSRLS.DisplayName);
            }

            if (!string.IsNullOrWhiteSpace(role.ValidUntil))
            {
                opts.Add($"VALID UNTIL '{EscapeLiteral(role.ValidUntil)}'");
            }

            if (!string.IsNullOrWhiteSpace(role.Password))
            {
                opts.Add($"PASSWORD '{EscapeLiteral(role.Password)}'");
            }

            return opts;
        }

        /// <summary>
        /// Doubling single quotes keeps the value inside its quoted literal, so it's becomes it''s.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value.Replace("'", "''");
        }
    }
}
