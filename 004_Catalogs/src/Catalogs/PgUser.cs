/*
 * Holds one user with create, superuser and replication flags, password and expiry as strings, and
 * per-user settings, the same fields as PgShadow.
 */
namespace Catalogs
{
    public struct PgUser
    {
        public string UseName { get; set; }
        public Oid UseSysId { get; set; }
        public bool UseCreateDb { get; set; }
        public bool UseSuper { get; set; }
        public bool UseRepl { get; set; }
        public string Passwd { get; set; }
        public string ValUntil { get; set; }
        public string[] UseConfig { get; set; }
    }
}
