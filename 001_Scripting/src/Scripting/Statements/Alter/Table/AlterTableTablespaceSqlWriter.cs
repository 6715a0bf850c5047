namespace Scripting.Statements.Alter.Table
{
    // ALTER TABLE name SET TABLESPACE ts;
    public static class AlterTableTablespaceSqlWriter
    {
        /// <summary>
        /// Stmt is also used by the cluster, oids and row level security writers, so changing its
        /// layout changes them all.
        /// </summary>
        public static string Write(string schema, string name, string tablespace)
            => Stmt(schema, name, "SET TABLESPACE " + tablespace);

        // Multi-line ALTER TABLE: "ALTER TABLE <name>\n    <body>;"
        internal static string Stmt(string schema, string name, string body)
            => "ALTER TABLE " + NameUtils.GetName(schema, name)
             + Environment.NewLine + "    " + body + ";";
    }
}
