namespace Scripting.Statements.Alter.Table
{
    // ALTER TABLE name [SET WITHOUT CLUSTER | CLUSTER ON <idx>];
    public static class AlterTableClusterSqlWriter
    {
        /// <summary>
        /// A null, empty or whitespace clusteredOn gives SET WITHOUT CLUSTER; otherwise the index
        /// name is appended verbatim.
        /// </summary>
        public static string Write(string schema, string name, string? clusteredOn)
            => AlterTableTablespaceSqlWriter.Stmt(schema, name,
               string.IsNullOrWhiteSpace(clusteredOn)
                   ? "SET WITHOUT CLUSTER"
                   : "CLUSTER ON " + clusteredOn);
    }
}
