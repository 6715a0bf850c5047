/*
 * Adds a replaceable list of access-control entries to any type that implements it.
 */
namespace DatabaseObjects {
    public interface IPrivileageable {
        List<ObjectAcl> Privileges { get; set; }
    }
}
