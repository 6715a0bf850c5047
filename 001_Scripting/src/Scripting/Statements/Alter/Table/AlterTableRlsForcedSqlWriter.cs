namespace Scripting.Statements.Alter.Table
{
    // Multi-line: ALTER TABLE name [NO ]\n    FORCE ROW LEVEL SECURITY;
    public static class AlterTableRlsForcedSqlWriter
    {
        /// <summary>
        /// When not forced, NO ends the first line, and FORCE ROW LEVEL SECURITY follows indented.
        /// </summary>
        public static string Write(string schema, string name, bool forced)
            => "ALTER TABLE " + NameUtils.GetName(schema, name)
             + (forced ? "" : " NO") + Environment.NewLine + "    FORCE ROW LEVEL SECURITY;";
    }
}
