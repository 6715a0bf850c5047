/*
 * Exposes an MCP tool that loads a live database and a baseline, usually a snapshot file, compares
 * them and reports what differs. Both inputs pass the environment check before parsing. The
 * baseline is handed to the comparer as the source and the live database as the target, so the
 * result is relabeled from the database's point of view. Identical entries are dropped, and drift
 * is reported whenever at least one other entry remains.
 */
using System.ComponentModel;
using GalteVel.Infrastructure;
using GalteVel.Output;
using GalteVel.Services;
using ModelContextProtocol.Server;
using DiffType = GalteVel.Output.DiffType;

namespace GalteVel.Mcp.Tools;

[McpServerToolType]
public class DetectDriftTool
{
    private readonly SchemaLoader _loader;
    private readonly ComparisonService _comparisonService;
    private readonly EnvironmentManager _envManager;
    private readonly Commands.McpServeSettings _settings;

    public DetectDriftTool(
        SchemaLoader loader,
        ComparisonService comparisonService,
        EnvironmentManager envManager,
        Commands.McpServeSettings settings)
    {
        _loader = loader;
        _comparisonService = comparisonService;
        _envManager = envManager;
        _settings = settings;
    }

    [McpServerTool(Name = "detect_drift"), Description("Compare the current state of a database against a baseline snapshot to detect untracked schema changes.")]
    public async Task<object> DetectDrift(
        [Description("Live database to check for drift — environment name (e.g. '@prod') or postgres:// URI")] string target,
        [Description("Path to the baseline snapshot .json file to compare against")] string baseline,
        CancellationToken cancellationToken = default)
    {
        EnforceAllowedEnvs(target);
        EnforceAllowedEnvs(baseline);

        var targetDatasource = DataSource.Parse(target, _envManager);
        var baselineDatasource = DataSource.Parse(baseline, _envManager);

        var progress = new Progress<string>(_ => { });
        // The two loads run one after another, current schema first, with a progress sink that
        // discards every message.
        var currentSchema = await _loader.LoadAsync(targetDatasource, null, null, progress, cancellationToken);
        var baselineSchema = await _loader.LoadAsync(baselineDatasource, null, null, progress, cancellationToken);

        var options = new ComparisonOptions();
        // The baseline is the comparison source and the live schema the target, which is why
        // Removed and Added are read inversely below.
        var result = _comparisonService.Compare(baselineSchema, currentSchema, options);

        var outOfBandChanges = result.Differences
            .Where(d => d.DiffType != DiffType.Identical)
            .Select(d => new
            {
                changeType = d.DiffType switch
                {
                    DiffType.Removed => "new_object",
                    DiffType.Added => "removed_object",
                    DiffType.Modified => "modified_object",
                    _ => "unknown"
                },
                objectType = d.ObjectType,
                objectName = string.IsNullOrEmpty(d.Schema) ? d.ObjectName : $"{d.Schema}.{d.ObjectName}",
                details = d.DiffType switch
                {
                    DiffType.Removed => $"{d.ObjectType} '{(string.IsNullOrEmpty(d.Schema) ? d.ObjectName : $"{d.Schema}.{d.ObjectName}")}' exists in database but not in baseline",
                    DiffType.Added => $"{d.ObjectType} '{(string.IsNullOrEmpty(d.Schema) ? d.ObjectName : $"{d.Schema}.{d.ObjectName}")}' exists in baseline but has been dropped from the database",
                    DiffType.Modified => $"{d.ObjectType} '{(string.IsNullOrEmpty(d.Schema) ? d.ObjectName : $"{d.Schema}.{d.ObjectName}")}' has been modified outside of migrations",
                    _ => ""
                },
                propertyDiffs = d.PropertyDiffs?.Select(p => new
                {
                    property = p.PropertyName,
                    baselineValue = p.SourceValue,
                    currentValue = p.TargetValue
                }).ToList()
            })
            .ToList();

        return new
        {
            driftDetected = outOfBandChanges.Count > 0,
            baselineSource = baselineSchema.Name,
            baselineTarget = currentSchema.Name,
            stats = new
            {
                total = result.Stats.Total,
                added = result.Stats.Removed,
                removed = result.Stats.Added,
                modified = result.Stats.Modified
            },
            outOfBandChanges,
            recommendation = outOfBandChanges.Count > 0
                ? "Review the changes above. Update your baseline snapshot or create a migration to track these changes."
                : "No drift detected. Database schema matches the baseline."
        };
    }

    /// <summary>
    /// Inputs without '@' pass only when they do not parse to a DatabaseSource, which lets a
    /// snapshot path through as the baseline but rejects raw connection URIs. '@' names must appear
    /// in the trimmed, case-insensitive comma list. Such inputs are parsed twice, once here and
    /// once for loading.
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
