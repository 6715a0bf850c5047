using System.Data.Common;

namespace Catalogs
{
    public struct PgAuthMember
    {
        /// <summary>
        /// Direct oid reference to a role, only used for reading membership info. Don't use for building commands since they can change between servers.
        /// </summary>
        public Oid RoleId { get; set; }
        /// <summary>
        /// Role, Member and Grantor are names, so use them rather than RoleId when building
        /// commands.
        /// </summary>
        public string Role { get; set; }
        public string Member { get; set; }
        public string Grantor { get; set; }
        /// <summary>
        /// True if member can grant member to another role
        /// </summary>
        public bool Admin_Option { get; set; }
    }
}
