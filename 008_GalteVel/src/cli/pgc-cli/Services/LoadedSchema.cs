using Catalogs;
using Comparison.Comparers;
using GalteVel.Infrastructure;

namespace GalteVel.Services;

/// <summary>
/// A schema loaded from a data source, ready for comparison.
/// </summary>
public class LoadedSchema
{
    /// <summary>
    /// Display name of the loaded schema.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// The schema source used by the comparison builders.
    /// </summary>
    public required ISchemaSource SchemaSource { get; init; }

    /// <summary>
    /// The data source the schema was loaded from.
    /// </summary>
    public required DataSource Source { get; init; }

    /// <summary>
    /// The catalog, when loaded from a database or snapshot.
    /// </summary>
    public PgCatalog? Catalog { get; init; }
}
