namespace Scripting.Statements.Alter.Table
{
    // Multi-line: ALTER TABLE name OWNER\n    TO owner;
    public static class AlterTableOwnerSqlWriter
    {
        /// <summary>
        /// The owner is appended verbatim after TO, on its own indented line.
        /// </summary>
        public static string Write(string schema, string name, string owner)
            => "ALTER TABLE " + NameUtils.GetName(schema, name) + " OWNER"
             + Environment.NewLine + "    TO " + owner + ";";
    }
}
