/*
 * Exposes an MCP tool that loads two schemas and returns the SQL script that brings the target in
 * line with the source. Both inputs first pass the environment check and are loaded in turn. The
 * script is then generated with default comparison options and the caller's transaction and
 * logging flags, and scanned for warning lines and a count of statement lines.
 */
using System.ComponentModel;
using GalteVel.Infrastructure;
using GalteVel.Services;
using ModelContextProtocol.Server;

namespace GalteVel.Mcp.Tools;

[McpServerToolType]
public class GenerateMigrationTool
{
    private readonly SchemaLoader _loader;
    private readonly ScriptGeneratorService _scriptGenerator;
    private readonly EnvironmentManager _envManager;
    private readonly Commands.McpServeSettings _settings;

    public GenerateMigrationTool(
        SchemaLoader loader,
        ScriptGeneratorService scriptGenerator,
        EnvironmentManager envManager,
        Commands.McpServeSettings settings)
    {
        _loader = loader;
        _scriptGenerator = scriptGenerator;
        _envManager = envManager;
        _settings = settings;
    }

    [McpServerTool(Name = "generate_migration"), Description("Generate a SQL migration script to bring the target database in sync with the source.")]
    public async Task<object> GenerateMigration(
        [Description("Source database — the schema you want to migrate TO (e.g. '@staging')")] string source,
        [Description("Target database — the schema you want to migrate FROM (e.g. '@prod')")] string target,
        [Description("Wrap the migration in a transaction. Default: true")] bool wrapTransaction = true,
        [Description("Include progress logging statements in the script. Default: false")] bool includeProgressLogging = false,
        CancellationToken cancellationToken = default)
    {
        EnforceAllowedEnvs(source);
        EnforceAllowedEnvs(target);

        var sourceSchema = await _loader.LoadAsync(
            DataSource.Parse(source, _envManager), null, null, new Progress<string>(_ => { }), cancellationToken);
        var targetSchema = await _loader.LoadAsync(
            DataSource.Parse(target, _envManager), null, null, new Progress<string>(_ => { }), cancellationToken);

        var options = new ComparisonOptions();
        var scriptOptions = new ScriptGeneratorOptions
        {
            WrapTransaction = wrapTransaction,
            IncludeProgressLogging = includeProgressLogging
        };

        var script = _scriptGenerator.GenerateScript(sourceSchema, targetSchema, options, scriptOptions, new Progress<string>(_ => { }));

        // Warning lines start with '-- ⚠' once indentation is trimmed; dashes and spaces are then
        // stripped, so '  -- ⚠ drops column' becomes '⚠ drops column'.
        var warnings = script.Split('\n')
            .Where(l => l.TrimStart().StartsWith("-- ⚠"))
            .Select(l => l.Trim().TrimStart('-').Trim())
            .ToList();

        // Counts lines that are not blank, not comments, and do not start with BEGIN or COMMIT
        // after trimming; a statement spread over three lines counts as three.
        var lineCount = script.Split('\n').Count(l => !string.IsNullOrWhiteSpace(l) && !l.TrimStart().StartsWith("--") && !l.TrimStart().StartsWith("BEGIN") && !l.TrimStart().StartsWith("COMMIT"));

        return new
        {
            script,
            lineCount,
            warnings
        };
    }

    /// <summary>
    /// Inputs without '@' are allowed unless they parse to a DatabaseSource; '@' names are checked
    /// against the trimmed comma list without regard to case, and an empty list allows everything.
    /// </summary>
    private void EnforceAllowedEnvs(string input)
    {
        if (string.IsNullOrEmpty(_settings.AllowedEnvs))
            return;

        if (!input.StartsWith('@'))
        {
            if (DataSource.Parse(input, _envManager) is DatabaseSource)
                throw new InvalidOperationException("Only '@environment' database connections are permitted when an allowed environment list is configured.");
            return;
        }

        var envName = input[1..];
        var allowed = _settings.AllowedEnvs.Split(',').Select(s => s.Trim());
        if (!allowed.Contains(envName, StringComparer.OrdinalIgnoreCase))
            throw new InvalidOperationException($"Environment '{envName}' is not in the allowed list.");
    }
}
