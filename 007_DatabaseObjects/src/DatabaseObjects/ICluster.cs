/*
 * Describes a database cluster by its roles and its tablespaces.
 */
namespace DatabaseObjects {
    public interface ICluster : INameable {
        IList<IRole> Roles { get; }
        IList<ITableSpace> TableSpaces { get; }
    }
}
