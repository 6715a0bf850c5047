/*
 * Holds one row-level policy: relation Oid, command as a char, permissive flag, role Oids, and
 * both expressions as text.
 */
namespace Catalogs
{
    public struct PgPolicy
    {
        public string PolName { get; set; }
        public Oid PolRelId { get; set; }
        public char PolCmd { get; set; }
        public bool PolPermissive { get; set; }
        public Oid[] PolRoles { get; set; }
        public string PolQual { get; set; }
        public string PolWithCheck { get; set; }
        /// <summary>
        /// These two lower-case fields hold the policy's schema and table as names.
        /// </summary>
        public string policyNamespace { get; set; }
        public string policyTable { get; set; }
    }
}
