/*
 * Writes ENABLE or DISABLE ROW LEVEL SECURITY for a table through the shared two-line Stmt helper
 * of AlterTableTablespaceSqlWriter.
 */
namespace Scripting.Statements.Alter.Table
{
    // ALTER TABLE name [ENABLE|DISABLE] ROW LEVEL SECURITY;
    public static class AlterTableRlsEnabledSqlWriter
    {
        public static string Write(string schema, string name, bool enabled)
            => AlterTableTablespaceSqlWriter.Stmt(schema, name,
               (enabled ? "ENABLE" : "DISABLE") + " ROW LEVEL SECURITY");
    }
}
