/*
 * Describes a database's read-only settings: owner, encoding, locale, tablespace, connection
 * limit, template and connection flags; only Privileges can be replaced.
 */
namespace DatabaseObjects;
public interface IDatabase : INameable
{
    string Owner { get; }
    string Encoding { get; }
    string LcCollate { get; }
    string LcCType { get; }
    string Tablespace { get; }
    int ConnectionLimit { get; }
    bool IsTemplate { get; }
    bool AllowConnections { get; }
    List<ObjectAcl> Privileges { get; set; }

}
