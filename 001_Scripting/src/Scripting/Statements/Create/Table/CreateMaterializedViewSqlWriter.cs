/*
 * Builds the CREATE MATERIALIZED VIEW script as one text string with a StringBuilder. It writes
 * the statement with its query and WITH DATA or WITH NO DATA. It can then append an owner change,
 * which depends on the options, and a comment statement when the view has comment text.
 */
using System;
using System.Text;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table
{
    public static class CreateMaterializedViewSqlWriter
    {
        public static string Write(IMaterializedView m, ScriptingOptions options) {

            options = options ?? new ScriptingOptions();

            string viewName = NameUtils.GetName(m);

            // RawQuery is used when it has any non-whitespace text; otherwise the stored Query is
            // used.
            string query = String.IsNullOrWhiteSpace(m.RawQuery) ? m.Query : m.RawQuery;

            // Trailing whitespace and then all trailing semicolons are removed so WITH DATA can
            // follow the query; for example "SELECT 1;;  " becomes "SELECT 1".
            query = query.TrimEnd().TrimEnd(';');

            StringBuilder statement = new StringBuilder();

            statement.Append($"CREATE MATERIALIZED VIEW {viewName} AS{Environment.NewLine}    {query} WITH {(m.WithData ? "" : "NO ")}DATA;");

            if( !options.IgnoreOwner ) {
                statement.Append(Environment.NewLine)
                    .Append(Environment.NewLine)
                    .Append($"ALTER MATERIALIZED VIEW {viewName} OWNER TO {m.Owner};");
            }

            if (!String.IsNullOrWhiteSpace(m.Comment))
            {
                // Single quotes in the comment are doubled so the text stays inside one SQL string
                // literal; for example it's becomes it''s.
                statement.Append($" COMMENT ON MATERIALIZED VIEW {viewName} IS '{m.Comment.Replace("'", "''")}' ;");
            }

            return statement.ToString();
        }

    }
}
