/*
 * Links a foreign table's relation Oid to its server Oid, with the table options as strings.
 */
namespace Catalogs
{
    public struct PgForeignTable
    {
        public Oid FtRelId { get; set; }
        public Oid FtServer { get; set; }
        public string[] FtOptions { get; set; }
    }
}
