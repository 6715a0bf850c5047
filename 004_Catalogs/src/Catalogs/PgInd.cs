/*
 * Holds one index as readable text: schema, table, index name, tablespace and the full index
 * definition.
 */
namespace Catalogs
{
    public struct PgInd
    {
        public string SchemaName { get; set; }
        public string TableName { get; set; }
        public string IndexName { get; set; }
        public string Tablespace { get; set; }
        public string IndexDef { get; set; }
    }
}
