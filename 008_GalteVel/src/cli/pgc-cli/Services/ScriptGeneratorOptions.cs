using ScriptPlanning;

namespace GalteVel.Services;

/// <summary>
/// Options for script generation from comparison results.
/// </summary>
public class ScriptGeneratorOptions
{
    /// <summary>
    /// Whether to wrap the script in a BEGIN/COMMIT transaction block.
    /// </summary>
    public bool WrapTransaction { get; set; } = true;

    /// <summary>
    /// Whether to include progress logging statements (RAISE NOTICE).
    /// </summary>
    public bool IncludeProgressLogging { get; set; }

    /// <summary>
    /// Direction of comparison: X->Y or Y->X.
    /// </summary>
    public ScriptingDirection Direction { get; set; } = ScriptingDirection.DeployingToY;

    /// <summary>
    /// Additional SQL to run before the comparison script (from --script-before).
    /// </summary>
    public string? PreScript { get; set; }

    /// <summary>
    /// Additional SQL to run after the comparison script (from --script-after).
    /// </summary>
    public string? PostScript { get; set; }
}
