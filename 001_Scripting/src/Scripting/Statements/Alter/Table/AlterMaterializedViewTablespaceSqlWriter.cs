/*
 * Writes the SET TABLESPACE form of ALTER MATERIALIZED VIEW on one line. The tablespace is
 * appended as given, without going through NameUtils.
 */
namespace Scripting.Statements.Alter.Table
{
    // ALTER MATERIALIZED VIEW <name> SET TABLESPACE <tablespace>;
    public static class AlterMaterializedViewTablespaceSqlWriter
    {
        public static string Write(string schema, string name, string tablespace)
            => "ALTER MATERIALIZED VIEW " + NameUtils.GetName(schema, name)
             + " SET TABLESPACE " + tablespace + ";";
    }
}
