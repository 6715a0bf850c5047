namespace Scripting.Statements.Alter.Table
{
    // ALTER MATERIALIZED VIEW <name> OWNER TO <owner>;
    public static class AlterMaterializedViewOwnerSqlWriter
    {
        /// <summary>
        /// The owner is appended as given, without quoting or a GetName call.
        /// </summary>
        public static string Write(string schema, string name, string owner)
            => "ALTER MATERIALIZED VIEW " + NameUtils.GetName(schema, name)
             + " OWNER TO " + owner + ";";
    }
}
