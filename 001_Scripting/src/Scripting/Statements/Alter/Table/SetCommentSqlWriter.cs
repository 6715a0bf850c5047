/*
 * Writes a two-line COMMENT ON <type> <schema-qualified name> IS ... statement. The object type
 * keyword is inserted verbatim.
 */
namespace Scripting.Statements.Alter.Table
{
    // COMMENT ON <kwType> <name>\n    IS '<comment>' ;
    // comment may be null/empty -> IS NULL.
    public static class SetCommentSqlWriter
    {
        public static string Write(string schema, string name,
                                   string objectTypeKeyword, string? comment)
        {
            // A blank comment writes IS NULL. Otherwise single quotes are doubled and the text is
            // wrapped in quotes, so it's becomes 'it''s'.
            var escaped = string.IsNullOrWhiteSpace(comment)
                ? "NULL"
                : "'" + comment!.Replace("'", "''") + "'";
            return "COMMENT ON " + objectTypeKeyword + " " + NameUtils.GetName(schema, name)
                 + Environment.NewLine + "    IS " + escaped + " ;";
        }
    }
}
