namespace Scripting.Statements.Alter.Table
{
    // COMMENT ON COLUMN <schema>.<table>.<column>\n    IS '<comment>' ;
    // IS NULL when comment is null/empty.
    public static class SetColumnCommentSqlWriter
    {
        public static string Write(string schema, string table, string column, string? comment)
        {
            // A null, empty or whitespace comment gives IS NULL; otherwise quotes are doubled, so
            // it's becomes 'it''s'.
            var text = string.IsNullOrWhiteSpace(comment) ? "NULL" : "'" + comment!.Replace("'", "''") + "'";
            // Each name part goes through GetName separately before the parts are joined with
            // dots.
            return "COMMENT ON COLUMN " + NameUtils.GetName(schema) + "." + NameUtils.GetName(table) + "." + NameUtils.GetName(column)
                 + Environment.NewLine + "    IS " + text + " ;";
        }
    }
}
