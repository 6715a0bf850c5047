using Catalogs;

namespace GalteVel.Services;

/// <summary>
/// Represents a snapshot file containing a serialized PostgreSQL catalog.
/// </summary>
public class SnapshotFile
{
    /// <summary>
    /// When the snapshot was created.
    /// </summary>
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// The hostname of the database server.
    /// </summary>
    public string? HostName { get; set; }

    /// <summary>
    /// The name of the database.
    /// </summary>
    public string? DatabaseName { get; set; }

    /// <summary>
    /// The complete PostgreSQL catalog.
    /// </summary>
    public required PgCatalog Catalog { get; set; }
}
