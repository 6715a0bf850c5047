/*
 * Writes REFRESH MATERIALIZED VIEW and appends WITH NO DATA only when the new with-data value is
 * false.
 */
namespace Scripting.Statements.Alter.Table
{
    // REFRESH MATERIALIZED VIEW <name> [WITH NO DATA];
    public static class RefreshMaterializedViewSqlWriter
    {
        public static string Write(string schema, string name, bool newWithDataValue)
            => "REFRESH MATERIALIZED VIEW " + NameUtils.GetName(schema, name)
             + (newWithDataValue ? "" : " WITH NO DATA") + ";";
    }
}
