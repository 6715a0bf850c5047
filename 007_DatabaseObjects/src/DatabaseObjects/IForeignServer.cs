/*
 * Describes a foreign server that names its wrapper, type, version and options as plain strings,
 * with an owner and privileges.
 */
namespace DatabaseObjects {
    public interface IForeignServer : INameable, IPrivileageable {
        string Owner { get; set; }
        string ForeignDataWrapper { get; set; }
        string ServerType { get; set; }
        string ServerVersion { get; set; }
        string ServerOptions { get; set; }
    }
}
