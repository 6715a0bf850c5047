/*
 * Describes a foreign table as an ordinary table definition paired with the name of its server.
 */
namespace DatabaseObjects {
    public interface IForeignTable : INameable, IPrivileageable {
        ITable Table { get; set; }
        IForeignServerName ForeignServer { get; set; }
    }
}
