/*
 * Model of a database role with its attribute flags, connection limit, expiry, password and member
 * list.
 */
namespace DatabaseObjects.Postgres
{
    public class Role : IRole
    {
        public Role() 
        {
            // Defaults to -1, PostgreSQL's value for no connection limit, so a Role built without
            // an explicit limit is unlimited.
            this.ConnectionLimit = -1;
        }
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public uint Oid { get; set; }
        public string Comment { get; set; }
        public bool IsSuperUser { get; set; }
        public bool CanCreateDb { get; set; }
        public bool CanCreateRole { get; set; }
        public bool Inherit { get; set; }
        public bool CanLogin { get; set; }
        public bool IsReplicationRole { get; set; }
        public bool ByPassesRowLevelSecurity { get; set; }
        public int ConnectionLimit { get; set; }
        public string ValidUntil { get; set; }
        public string Password { get; set; }
        public List<RoleMember> Members { get; set; }
    }
}
