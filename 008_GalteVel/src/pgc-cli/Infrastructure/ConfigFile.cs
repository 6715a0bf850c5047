/*
 * Plain data classes that YAML deserialization fills: ConfigFile is the root, with one nullable
 * section per top-level key, and each section holds optional settings that stay null or false when
 * their key is absent.
 */
namespace GalteVel.Infrastructure;

public class ConfigFile
{
	public ConnectionConfig? Connection { get; set; }
	/// <summary>
	/// Keyed by environment name; only entries with a non-empty Uri are later copied into the
	/// EnvironmentManager.
	/// </summary>
	public Dictionary<string, EnvironmentConfig>? Environments { get; set; }
	public ComparisonConfig? Comparison { get; set; }
	public OutputConfig? Output { get; set; }
	public ScriptConfig? Script { get; set; }
}

public class ConnectionConfig
{
	public string? Default { get; set; }
}

public class EnvironmentConfig
{
	public string? Uri { get; set; }
	/// <summary>
	/// A bool rather than bool?, so a missing readonly key reads as false.
	/// </summary>
	public bool Readonly { get; set; }
	public string? Description { get; set; }
}

public class ComparisonConfig
{
	public List<string>? Ignore { get; set; }
	public List<string>? ExcludeSchemas { get; set; }
	public List<string>? ExcludePatterns { get; set; }
	public List<string>? IncludePatterns { get; set; }
	public List<string>? Only { get; set; }
}

public class OutputConfig
{
	public string? Format { get; set; }
	public string? Color { get; set; }
}

public class ScriptConfig
{
	public bool WrapTransaction { get; set; }
	public bool DryRunChecks { get; set; }
	public string? PreScript { get; set; }
	public string? PostScript { get; set; }
}
