/*
 * Describes a role membership with an admin flag and nullable grantor and member names.
 */
namespace DatabaseObjects
{
    public class RoleMember : DatabaseObjectName
    {
        public bool AdminOption { get; set; }
        public string? Grantor { get; set; }
        public string? Member { get; set; }
    }
}
