/*
 * Holds one role's privilege flags, connection limit, password and expiry as strings, per-role
 * settings, Oid and comment.
 */
using System.Reflection.Metadata;

namespace Catalogs
{
    public struct PgRole
    {
        public string RolName { get; set; }
        public bool RolSuper { get; set; }
        public bool RolInherit { get; set; }
        public bool RolCreateRole { get; set; }
        public bool RolCreateDb { get; set; }
        public bool RolCanLogin { get; set; }
        public bool RolReplication { get; set; }
        public int RolConnLimit { get; set; }
        public string RolPassword { get; set; }
        public string RolValidUntil { get; set; }
        public bool RolByPassRls { get; set; }
        public string[] RolConfig { get; set; }
        public Oid Oid { get; set; }
        /// <summary>
        /// Comment is the only field here declared as string?, so callers should expect it to be
        /// null, while the other strings carry no such marker.
        /// </summary>
        public string? Comment { get; set; }
    }
}
