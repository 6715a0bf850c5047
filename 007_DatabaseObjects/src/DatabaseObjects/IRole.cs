/*
 * Describes a role by its superuser, creation, inherit, login, replication and row-security bypass
 * flags, its connection limit, password, member entries, and an expiry stored as nullable text.
 */
namespace DatabaseObjects {
    public interface IRole : INameable {
        bool IsSuperUser { get; set; }
        bool CanCreateDb { get; set; }
        bool CanCreateRole { get; set; }
        bool Inherit { get; set; }
        bool CanLogin { get; set; }
        bool IsReplicationRole { get; set; }
        bool ByPassesRowLevelSecurity { get; set; }
        int ConnectionLimit { get; set; }
        string? ValidUntil { get; set; }
        string Password { get; set; }
        List<RoleMember> Members { get; set; }
    }
}
