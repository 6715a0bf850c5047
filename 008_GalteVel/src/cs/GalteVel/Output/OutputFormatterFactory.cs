namespace GalteVel.Output;

/// <summary>
/// Options for configuring output formatters.
/// </summary>
public class OutputFormatterOptions
{
    /// <summary>
    /// Whether to wrap output in a transaction (for SQL output).
    /// </summary>
    public bool WrapTransaction { get; set; }

    /// <summary>
    /// Script to prepend before migration (for SQL output).
    /// </summary>
    public string? PreScript { get; set; }

    /// <summary>
    /// Script to append after migration (for SQL output).
    /// </summary>
    public string? PostScript { get; set; }
}

/// <summary>
/// Factory for creating output formatters.
/// </summary>
public static class OutputFormatterFactory
{
    /// <summary>
    /// Create an output formatter based on the desired format.
    /// </summary>
    /// <param name="format">The output format.</param>
    /// <param name="options">Optional formatter options.</param>
    /// <returns>An output formatter instance.</returns>
    public static IOutputFormatter Create(OutputFormat format, OutputFormatterOptions? options = null)
    {
        // Default options give the Sql formatter no transaction wrapping and no pre or post
        // scripts when the caller passes none.
        options ??= new OutputFormatterOptions();

        // Options affect only the Sql formatter. An enum value outside the named members falls
        // back to Human instead of throwing.
        return format switch
        {
            OutputFormat.Human => new HumanOutputFormatter(),
            OutputFormat.Json => new JsonOutputFormatter(),
            OutputFormat.Sql => new SqlOutputFormatter(options.WrapTransaction, options.PreScript, options.PostScript),
            OutputFormat.Markdown => new MarkdownOutputFormatter(),
            OutputFormat.Github => new GithubActionsOutputFormatter(),
            OutputFormat.JUnit => new JUnitOutputFormatter(),
            OutputFormat.Quiet => new QuietOutputFormatter(),
            _ => new HumanOutputFormatter()
        };
    }
}
