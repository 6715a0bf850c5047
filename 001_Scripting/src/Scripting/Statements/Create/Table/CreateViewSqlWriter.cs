/*
 * Produces the CREATE VIEW script as plain text in one pass. It writes the header with an optional
 * security barrier, then the query, then either a check option or a bare semicolon. After blank
 * lines it can add an owner change, one GRANT per privilege entry and a comment. Null options mean
 * defaults, and the options decide whether the owner and grant parts appear.
 */
using System;
using System.Linq;
using System.Text;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table
{
    public static class CreateViewSqlWriter
    {
        public static string Write(IView v, ScriptingOptions options) {

            options = options ?? new ScriptingOptions();

            string viewName = NameUtils.GetName(v);

            StringBuilder statement = new StringBuilder();

            statement.Append($"CREATE VIEW {viewName}");

            if( v.SecurityBarrier ) {
                statement.Append(" WITH ( security_barrier )");
            }

            statement.Append(" AS");

            // Any check option other than None makes the terminating semicolon come after the
            // CHECK OPTION text instead of straight after the query.
            bool createWithCheck = v.CheckOptionType != ViewCheckOption.None;

            string query = String.IsNullOrWhiteSpace(v.RawQuery) ? v.Query : v.RawQuery;

            query = query.TrimEnd().TrimEnd(';');

            statement.Append($"{Environment.NewLine}    {query}");

            if( createWithCheck ) {
                // Local adds LOCAL; every other non-None value gives plain WITH CHECK OPTION.
                statement.Append($" WITH {(v.CheckOptionType == ViewCheckOption.Local ? "LOCAL " : "")}CHECK OPTION;");
            } else {
                statement.Append(";");
            }

            if( !options.IgnoreOwner ) {
                statement
                    .Append(Environment.NewLine)
                    .Append(Environment.NewLine)
                    .Append($"ALTER VIEW {viewName} OWNER TO {v.Owner};");
            }

            // The property pattern skips both a null and an empty privilege list, so no extra
            // blank line is written when there is nothing to grant.
            if( !options.IgnorePrivileges && v.Privileges is { Count: > 0 } ) {

                statement.Append(Environment.NewLine);

                foreach( var acl in v.Privileges ) {

                    statement.Append(Environment.NewLine)
                        .Append($"GRANT {String.Join(" , ", acl.Privileges.Select(p => p.Name))} ON TABLE {viewName} TO {NameUtils.GetName(acl.Grantee)} ;");
                }
            }

            if( !String.IsNullOrWhiteSpace(v.Comment) ) {
                statement.Append(Environment.NewLine)
                        .Append(Environment.NewLine)
                        .Append($"COMMENT ON VIEW {viewName} IS '{v.Comment.Replace("'", "''")}' ;");
            }

            return statement.ToString();
        }
    }
}
