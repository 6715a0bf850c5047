/*
 * Serves the compare_schemas MCP tool. Each side is given as an environment name, URI or snapshot
 * path; it is resolved, loaded through SchemaLoader, compared by ComparisonService under optional
 * type, schema and name filters, and reduced to a JSON-friendly object. When an allowed
 * environment list is configured, two checks work together. EnforceAllowedEnvs vets '@' names
 * against the list, and EnforceAllowedDatabase rejects any other input that resolves to a live
 * database, so snapshot files stay usable.
 */
using System.ComponentModel;
using ModelContextProtocol.Server;
using GalteVel.Commands;
using GalteVel.Infrastructure;
using GalteVel.Services;

namespace GalteVel.Mcp.Tools;

[McpServerToolType]
public class CompareSchemasTool
{
    private readonly SchemaLoader _loader;
    private readonly ComparisonService _comparisonService;
    private readonly EnvironmentManager _envManager;
    private readonly McpServeSettings _settings;

    public CompareSchemasTool(
        SchemaLoader loader,
        ComparisonService comparisonService,
        EnvironmentManager envManager,
        McpServeSettings settings)
    {
        _loader = loader;
        _comparisonService = comparisonService;
        _envManager = envManager;
        _settings = settings;
    }

    [McpServerTool(Name = "compare_schemas"), Description("Compare two PostgreSQL database schemas and return the list of differences.")]
    public async Task<object> CompareSchemas(
        [Description("Source database — environment name (e.g. 'staging'), postgres:// URI, or snapshot .json path")] string source,
        [Description("Target database — environment name (e.g. 'prod'), postgres:// URI, or snapshot .json path")] string target,
        [Description("Comma-separated object types to compare, e.g. 'tables,views,functions'. Omit to compare everything.")] string? only = null,
        [Description("Comma-separated schemas to restrict comparison to, e.g. 'public,app'")] string? schemas = null,
        [Description("Wildcard pattern for object names to exclude, e.g. '*_backup,tmp_*'")] string? excludePattern = null,
        CancellationToken cancellationToken = default)
    {
        // Both inputs are checked before either is parsed, so a disallowed environment fails
        // before it is ever resolved.
        EnforceAllowedEnvs(source);
        EnforceAllowedEnvs(target);

        var sourceDatasource = DataSource.Parse(source, _envManager);
        var targetDatasource = DataSource.Parse(target, _envManager);

        EnforceAllowedDatabase(source, sourceDatasource);
        EnforceAllowedDatabase(target, targetDatasource);

        // Loader progress messages are discarded, and source and target are loaded one after the
        // other, not at the same time.
        var progress = new Progress<string>(_ => { });
        var sourceSchema = await _loader.LoadAsync(sourceDatasource, progress: progress, cancellationToken: cancellationToken);
        var targetSchema = await _loader.LoadAsync(targetDatasource, progress: progress, cancellationToken: cancellationToken);

        var options = new ComparisonOptions
        {
            SchemaFilter = schemas,
            ExcludePattern = excludePattern,
            ObjectTypes = only is null ? null : new HashSet<string>(
                only.Split(',').Select(DiffCommand.NormalizeObjectType),
                StringComparer.OrdinalIgnoreCase)
        };

        var result = _comparisonService.Compare(sourceSchema, targetSchema, options);

        return new
        {
            hasDifferences = result.Stats.Added + result.Stats.Modified + result.Stats.Removed > 0,
            stats = new { total = result.Stats.Total, identical = result.Stats.Identical, added = result.Stats.Added, modified = result.Stats.Modified, removed = result.Stats.Removed },
            differences = result.Differences
                .Where(d => d.DiffType != Output.DiffType.Identical)
                .Select(d => new
                {
                    type = d.ObjectType,
                    schema = d.Schema,
                    name = d.ObjectName,
                    diffType = d.DiffType.ToString().ToLowerInvariant(),
                    properties = d.PropertyDiffs?.Select(p => new { property = p.PropertyName, source = p.SourceValue, target = p.TargetValue }).ToList()
                })
                .ToList(),
            durationMs = (long)result.Duration.TotalMilliseconds
        };
    }

    /// <summary>
    /// Unlike the apply tool's check, an input without '@' returns early here and is left to
    /// EnforceAllowedDatabase.
    /// </summary>
    private void EnforceAllowedEnvs(string input)
    {
        if (string.IsNullOrEmpty(_settings.AllowedEnvs) || !input.StartsWith('@'))
            return;

        var envName = input[1..];
        var allowed = _settings.AllowedEnvs.Split(',').Select(s => s.Trim());
        if (!allowed.Contains(envName, StringComparer.OrdinalIgnoreCase))
            throw new InvalidOperationException($"Environment '{envName}' is not in the allowed list.");
    }

    private void EnforceAllowedDatabase(string input, object datasource)
    {
        if (string.IsNullOrEmpty(_settings.AllowedEnvs) || input.StartsWith('@'))
            return;

        if (datasource is DatabaseSource)
            throw new InvalidOperationException("Only '@environment' database connections are permitted when an allowed environment list is configured.");
    }
}
