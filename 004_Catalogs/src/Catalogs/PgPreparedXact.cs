/*
 * Holds one prepared transaction as five strings: transaction id, global id, preparation time,
 * owner and database.
 */
namespace Catalogs
{
    public struct PgPreparedXact
    {
        public string Transaction { get; set; }
        public string Gid { get; set; }
        public string Prepared { get; set; }
        public string Owner { get; set; }
        public string Database { get; set; }
    }
}
