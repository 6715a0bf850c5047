/*
 * Holds one rule as text: schema, table, rule name and the full definition.
 */
namespace Catalogs
{
    public struct PgRule
    {
        public string SchemaName { get; set; }
        public string TableName { get; set; }
        public string RuleName { get; set; }
        public string Definition { get; set; }
    }
}
