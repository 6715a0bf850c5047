/*
 * Keeps a name-to-environment map that is loaded once from a JSON file and rewritten in full after
 * each add or remove. By default the file is environments.json in a .pgc folder under the user's
 * home. Names are stored lowercased in a case-insensitive dictionary, so lookups, replacements and
 * removals all ignore case. If the file fails to load, the map is left empty and the error is
 * recorded, and every later save then throws instead of overwriting the file. DataSource.Parse
 * uses GetEnvironment to turn '@name' or a bare name into a connection URI.
 */
using System.Text.Json;

namespace GalteVel.Infrastructure;

/// <summary>
/// Represents a named database connection environment (e.g., prod, staging, dev)
/// </summary>
public class ConnectionEnvironment
{
    /// <summary>
    /// Friendly name for the environment (e.g., "prod", "staging")
    /// </summary>
    public required string Name { get; set; }
    
    /// <summary>
    /// PostgreSQL connection URI
    /// </summary>
    public required string Uri { get; set; }
    
    /// <summary>
    /// Whether this environment is marked as read-only (recommended for production)
    /// </summary>
    public bool ReadOnly { get; set; }
    
    /// <summary>
    /// Optional description
    /// </summary>
    public string? Description { get; set; }
}

/// <summary>
/// Manages named database connection environments stored in ~/.pgc/environments.json
/// </summary>
public class EnvironmentManager
{
    private readonly string _environmentsPath;
    private Dictionary<string, ConnectionEnvironment> _environments;
    /// <summary>
    /// Set only when the file exists but cannot be read or parsed. It blocks SaveEnvironments, so a
    /// bad file is not replaced with an empty list.
    /// </summary>
    private Exception? _loadError;

    public EnvironmentManager(string? environmentsPath = null)
    {
        _environmentsPath = environmentsPath ?? GetDefaultEnvironmentsPath();
        _environments = LoadEnvironments();
    }

    private static string GetDefaultEnvironmentsPath()
    {
        var homeDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var configDir = Path.Combine(homeDir, ".pgc");
        // This creates the folder as a side effect, so constructing with the default path touches
        // the file system even if nothing is ever saved.
        Directory.CreateDirectory(configDir);
        return Path.Combine(configDir, "environments.json");
    }

    public IReadOnlyList<ConnectionEnvironment> GetAllEnvironments() => 
        _environments.Values.ToList();

    public ConnectionEnvironment? GetEnvironment(string name) =>
        _environments.TryGetValue(name.ToLowerInvariant(), out var env) ? env : null;

    public void AddEnvironment(ConnectionEnvironment environment)
    {
        // Adding a name that already exists in any letter case replaces that entry, and the file
        // is saved straight after.
        _environments[environment.Name.ToLowerInvariant()] = environment;
        SaveEnvironments();
    }

    public bool RemoveEnvironment(string name)
    {
        var removed = _environments.Remove(name.ToLowerInvariant());
        if (removed)
        {
            SaveEnvironments();
        }
        return removed;
    }

    private Dictionary<string, ConnectionEnvironment> LoadEnvironments()
    {
        if (!File.Exists(_environmentsPath))
            return new Dictionary<string, ConnectionEnvironment>(StringComparer.OrdinalIgnoreCase);

        try
        {
            var json = File.ReadAllText(_environmentsPath);
            var envs = JsonSerializer.Deserialize<List<ConnectionEnvironment>>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });
            // ToDictionary throws on two entries whose names differ only by case, so such a file
            // counts as a load failure. A JSON 'null' body yields an empty map rather than an
            // error.
            return envs?.ToDictionary(e => e.Name.ToLowerInvariant(), e => e, StringComparer.OrdinalIgnoreCase)
                   ?? new Dictionary<string, ConnectionEnvironment>(StringComparer.OrdinalIgnoreCase);
        }
        catch (Exception ex)
        {
            _loadError = ex;
            return new Dictionary<string, ConnectionEnvironment>(StringComparer.OrdinalIgnoreCase);
        }
    }

    private void SaveEnvironments()
    {
        // When this throws, the in-memory change the caller just made stays in place.
        if (_loadError != null)
            throw new InvalidOperationException(
                $"Environments file '{_environmentsPath}' could not be loaded and will not be overwritten: {_loadError.Message}",
                _loadError);

        var envs = _environments.Values.ToList();
        // Property names are saved in camelCase; loading ignores case, so the file reads back
        // unchanged.
        var json = JsonSerializer.Serialize(envs, new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        });
        
        var dir = Path.GetDirectoryName(_environmentsPath);
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);
            
        File.WriteAllText(_environmentsPath, json);
    }
}
