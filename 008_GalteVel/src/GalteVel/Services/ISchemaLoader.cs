using Comparison.Comparers;
using GalteVel.Infrastructure;

namespace GalteVel.Services;

/// <summary>
/// Loads a schema from a data source.
/// </summary>
public interface ISchemaLoader
{
    Task<LoadedSchema> LoadAsync(
        DataSource source,
        ObjectTypeFilterOptions? filterOptions = null,
        SnapshotOptions? snapshotOptions = null,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);
}
