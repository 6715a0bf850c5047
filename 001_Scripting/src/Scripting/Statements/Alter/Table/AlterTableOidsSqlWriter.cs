/*
 * Writes ALTER TABLE <name> SET WITH OIDS or SET WITHOUT OIDS through the shared two-line Stmt
 * helper of AlterTableTablespaceSqlWriter.
 */
namespace Scripting.Statements.Alter.Table
{
    // ALTER TABLE name SET [WITH|WITHOUT] OIDS;
    public static class AlterTableOidsSqlWriter
    {
        public static string Write(string schema, string name, bool withOids)
            => AlterTableTablespaceSqlWriter.Stmt(schema, name,
               "SET " + (withOids ? "WITH" : "WITHOUT") + " OIDS");
    }
}
