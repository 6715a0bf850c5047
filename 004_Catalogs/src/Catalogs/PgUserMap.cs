/*
 * Holds one user mapping that links a user to a foreign server by Oid and name, with its options
 * as strings.
 */
namespace Catalogs
{
    public struct PgUserMapping
    {
        public Oid UmId { get; set; }
        public Oid SrvId { get; set; }
        public string SrvName { get; set; }
        public Oid UmUser { get; set; }
        public string UseName { get; set; }
        public string[] UmOptions { get; set; }
    }
}
