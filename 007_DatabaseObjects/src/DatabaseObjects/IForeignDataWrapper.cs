/*
 * Describes a foreign data wrapper by its handler and validator function names, owner and
 * privileges.
 */
namespace DatabaseObjects {
    public interface IForeignDataWrapper : INameable {
        string HandlerFunction { get; set; }
        string Owner { get; set; }
        string ValidatorFunction { get; set; }
        List<ObjectAcl> Privileges { get; set; }
    }
}
