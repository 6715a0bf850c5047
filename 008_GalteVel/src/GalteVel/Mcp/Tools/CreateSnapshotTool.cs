/*
 * Exposes an MCP tool that reads the schema of a live database and writes it to disk as a JSON
 * snapshot. A call first checks the source against the configured environment list, parses it, and
 * refuses anything that is not a database connection. SchemaLoader then fills the catalog, which
 * is wrapped with host, database name and a UTC timestamp and serialized with the shared settings.
 * The reply reports the snapshot name, path, file size and counts of tables, views and functions.
 */
using System.ComponentModel;
using Comparison.Comparers;
using DatabaseObjects;
using Newtonsoft.Json;
using GalteVel.Infrastructure;
using GalteVel.Services;
using ModelContextProtocol.Server;

namespace GalteVel.Mcp.Tools;

[McpServerToolType]
public class CreateSnapshotTool
{
    /// <summary>
    /// Auto adds type names only where a runtime type differs from the declared one, All writes
    /// $id/$ref markers so shared objects are stored once, and IgnoreAndPopulate omits default
    /// values and restores them on read; the Error handler marks each serialization error handled,
    /// so the failing member is skipped and writing carries on.
    /// </summary>
    private static readonly JsonSerializerSettings SerializationSettings = new()
    {
        TypeNameHandling = TypeNameHandling.Auto,
        PreserveReferencesHandling = PreserveReferencesHandling.All,
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate,
        Formatting = Formatting.None,
        Converters = [new ShortArrayConverter()],
        Error = (_, args) => args.ErrorContext.Handled = true
    };

    private readonly SchemaLoader _loader;
    private readonly EnvironmentManager _envManager;
    private readonly Commands.McpServeSettings _settings;

    public CreateSnapshotTool(SchemaLoader loader, EnvironmentManager envManager, Commands.McpServeSettings settings)
    {
        _loader = loader;
        _envManager = envManager;
        _settings = settings;
    }

    [McpServerTool(Name = "create_snapshot"), Description("Capture the current schema of a database and save it as a JSON snapshot file for later comparison.")]
    public async Task<object> CreateSnapshot(
        [Description("Database to snapshot — environment name (e.g. '@prod') or postgres:// URI")] string source,
        [Description("Snapshot filename without extension (default: <source>-<timestamp>)")] string? name = null,
        [Description("Directory to save the snapshot in (default: current directory)")] string? outputDir = null,
        CancellationToken cancellationToken = default)
    {
        EnforceAllowedEnvs(source);

        var dataSource = DataSource.Parse(source, _envManager);

        if (dataSource is not DatabaseSource dbSource)
            throw new InvalidOperationException("create_snapshot only supports live database connections.");

        var progress = new Progress<string>(_ => { });
        var loaded = await _loader.LoadAsync(dataSource, null, null, progress, cancellationToken);

        if (loaded.Catalog is null)
            throw new InvalidOperationException("Failed to load catalog from database.");

        var timestamp = DateTime.UtcNow;
        // The default name is the loaded name with '/' turned into '-' and ':' removed, plus the
        // UTC time, so a source named 'db:1/app' yields 'db1-app-yyyyMMdd-HHmmss' with the digits
        // filled in.
        var snapshotName = name ?? $"{loaded.Name.Replace("/", "-").Replace(":", "")}-{timestamp:yyyyMMdd-HHmmss}";

        // The check ignores case, so 'base.JSON' is kept as it is while 'base' becomes
        // 'base.json'.
        var fileName = snapshotName.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? snapshotName : snapshotName + ".json";

        var dir = string.IsNullOrEmpty(outputDir) ? Directory.GetCurrentDirectory() : outputDir;
        var filePath = Path.Combine(dir, fileName);

        var builder = dbSource.GetConnectionBuilder();
        var file = new SnapshotFile
        {
            CreatedAt = timestamp,
            HostName = builder.Host,
            DatabaseName = builder.Database,
            Catalog = loaded.Catalog
        };

        var json = JsonConvert.SerializeObject(file, SerializationSettings);
        await File.WriteAllTextAsync(filePath, json, cancellationToken);

        var fileInfo = new FileInfo(filePath);
        var objectCounts = new
        {
            tables = loaded.SchemaSource.GetTables().Count(),
            views = loaded.SchemaSource.GetViews().Count(),
            functions = loaded.SchemaSource.GetFunctions().Count()
        };

        return new
        {
            snapshot = new
            {
                name = snapshotName,
                createdAt = timestamp.ToString("O"),
                sourceDatabase = loaded.Name,
                objectCounts
            },
            filePath,
            fileSizeBytes = fileInfo.Length
        };
    }

    private void EnforceAllowedEnvs(string input)
    {
        if (string.IsNullOrEmpty(_settings.AllowedEnvs))
            return;

        if (!input.StartsWith('@'))
            throw new InvalidOperationException("Only environments from the allowed list may be used when an allowed list is configured.");

        var envName = input[1..];
        var allowed = _settings.AllowedEnvs.Split(',').Select(s => s.Trim());

        if (!allowed.Contains(envName, StringComparer.OrdinalIgnoreCase))
            throw new InvalidOperationException($"Environment '{envName}' is not in the allowed list.");
    }
}
