/*
 * Pairs a database Oid and a role Oid with an array of configuration setting strings.
 */
namespace Catalogs
{
    public struct PgDbRoleSetting
    {
        public Oid SetDatabase { get; set; }
        public Oid SetRole { get; set; }
        public string[] SetConfig { get; set; }
    }
}
