/*
 * Describes an access-control entry by grantor, grantee and privilege list, on top of the shared
 * name fields.
 */
namespace DatabaseObjects {
    public class ObjectAcl : DatabaseObjectName {
        public string Grantor { get; set; }
        public string Grantee { get; set; }
        public List<Privilege> Privileges { get; set; }
    }
}
