namespace GalteVel.Output;

/// <summary>
/// Output format for comparison results.
/// </summary>
public enum OutputFormat
{
    /// <summary>Human-readable output with colors (default).</summary>
    Human,
    
    /// <summary>JSON output for programmatic parsing.</summary>
    Json,
    
    /// <summary>SQL-only output (migration script).</summary>
    Sql,
    
    /// <summary>Markdown report.</summary>
    Markdown,
    
    /// <summary>GitHub Actions annotations.</summary>
    Github,
    
    /// <summary>JUnit XML format for CI systems.</summary>
    JUnit,
    
    /// <summary>Quiet mode - no output, just exit code.</summary>
    Quiet
}

/// <summary>
/// Helper to parse output format from string.
/// </summary>
public static class OutputFormatExtensions
{
    /// <summary>
    /// Null or blank input means Human. Matching ignores case through ToLowerInvariant and accepts
    /// several aliases per format. Any other value throws, and the message holds the text as given.
    /// </summary>
    public static OutputFormat Parse(string format)
    {
        if (string.IsNullOrWhiteSpace(format))
            return OutputFormat.Human;

        return format.ToLowerInvariant() switch
        {
            "human" or "text" or "console" => OutputFormat.Human,
            "json" => OutputFormat.Json,
            "sql" => OutputFormat.Sql,
            "markdown" or "md" => OutputFormat.Markdown,
            "gh" or "github" or "github-actions" => OutputFormat.Github,
            "junit" or "xunit" or "xml" => OutputFormat.JUnit,
            "quiet" or "q" => OutputFormat.Quiet,
            _ => throw new ArgumentException($"Unknown output format: {format}")
        };
    }
}
