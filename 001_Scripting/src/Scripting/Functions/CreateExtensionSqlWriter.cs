/*
 * Writes CREATE EXTENSION with optional SCHEMA and quoted VERSION parts. When a comment exists, a
 * COMMENT ON EXTENSION statement follows on the same line.
 */
using DatabaseObjects;

namespace Scripting.Statements.Create.Table;

public static class CreateExtensionSqlWriter
{
    public static string Write(IExtension x)
    {
        var sql = "CREATE EXTENSION " + NameUtils.GetName(x.Name);

        if (!string.IsNullOrWhiteSpace(x.SchemaName))
        {
            sql += " SCHEMA " + x.SchemaName;
        }

        if (!string.IsNullOrWhiteSpace(x.Version))
        {
            sql += " VERSION '" + x.Version + "'";
        }
        
        sql += ";";
        
        if (!string.IsNullOrWhiteSpace(x.Comment))
        {
            // Single quotes are doubled so the comment stays one SQL literal: it's becomes
            // 'it''s'.
            sql += " COMMENT ON EXTENSION " + NameUtils.GetName(x) + " IS '" + x.Comment.Replace("'", "''") + "' ;";
        }

        return sql;
    }
}
