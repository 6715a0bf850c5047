/*
 * Holds one prepared statement with its text, its preparation time as a string, its parameter type
 * names, and whether it came from SQL.
 */
namespace Catalogs
{
    public struct PgPreparedStatement
    {
        public string Name { get; set; }
        public string Schema { get; set; }
        public string Statement { get; set; }
        public string Prepare_Time { get; set; }
        public string[] Parameter_Types { get; set; }
        public bool From_Sql { get; set; }
    }
}
