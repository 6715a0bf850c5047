/*
 * Turns a role catalog row into a Role, attaching as members the auth-member rows whose RoleId
 * matches the role's oid.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public class RoleFactory
    {
        public IRole CreateRole(PgRole pgRole, IList<PgAuthMember> authMembers)
        {
            // Filtering by RoleId means a role with no matching auth-member rows gets an empty
            // Members list rather than null.
            List<PgAuthMember> members = authMembers.Where(a => a.RoleId == pgRole.Oid).ToList();

            // The catalog's ConnectionLimit overwrites the -1 set by the Role constructor, and
            // each RoleMember gets the member's name as both Name and Member.
            return new Role
            {
                Name = pgRole.RolName,
                Oid = pgRole.Oid.Value,
                IsSuperUser = pgRole.RolSuper,
                CanCreateDb = pgRole.RolCreateDb,
                CanCreateRole = pgRole.RolCreateRole,
                Inherit = pgRole.RolInherit,
                CanLogin = pgRole.RolCanLogin,
                IsReplicationRole = pgRole.RolReplication,
                ByPassesRowLevelSecurity = pgRole.RolByPassRls,
                ConnectionLimit = pgRole.RolConnLimit,
                ValidUntil = pgRole.RolValidUntil,
                Password = pgRole.RolPassword,
                Comment = pgRole.Comment,
                Members = members
                .Select(m => new RoleMember
                {
                    Name = m.Member,
                    Member = m.Member,
                    Grantor = m.Grantor,
                    AdminOption = m.Admin_Option
                }).ToList()
            };
        }
    }
}
