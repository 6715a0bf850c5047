/*
 * Exposes an MCP tool that explains how one named object differs between two databases and, where
 * possible, shows the part of the migration script that touches it. Both sources pass the
 * environment check, are loaded in turn and are compared with default options. The object
 * reference is split into schema and name and matched against the differences. If a difference is
 * found, a full migration script is generated for the two schemas and the comment-delimited
 * sections naming the object are cut out of it. A missing match is answered with found = false
 * rather than an error.
 */
using System.ComponentModel;
using GalteVel.Infrastructure;
using GalteVel.Output;
using GalteVel.Services;
using ModelContextProtocol.Server;
using DiffType = GalteVel.Output.DiffType;

namespace GalteVel.Mcp.Tools;

[McpServerToolType]
public class ExplainDifferenceTool
{
    private readonly SchemaLoader _loader;
    private readonly ComparisonService _comparisonService;
    private readonly ScriptGeneratorService _scriptGenerator;
    private readonly EnvironmentManager _envManager;
    private readonly Commands.McpServeSettings _settings;

    public ExplainDifferenceTool(
        SchemaLoader loader,
        ComparisonService comparisonService,
        ScriptGeneratorService scriptGenerator,
        EnvironmentManager envManager,
        Commands.McpServeSettings settings)
    {
        _loader = loader;
        _comparisonService = comparisonService;
        _scriptGenerator = scriptGenerator;
        _envManager = envManager;
        _settings = settings;
    }

    [McpServerTool(Name = "explain_difference"), Description("Get a detailed explanation of the differences for a specific database object between two sources.")]
    public async Task<object> ExplainDifference(
        [Description("Source database — the schema you want to migrate TO (e.g. '@staging')")] string source,
        [Description("Target database — the schema you want to migrate FROM (e.g. '@prod')")] string target,
        [Description("The object to explain, in schema.name format (e.g. 'public.users')")] string @object,
        CancellationToken cancellationToken = default)
    {
        EnforceAllowedEnvs(source);
        EnforceAllowedEnvs(target);

        var (objectSchema, objectName) = ParseObjectRef(@object);

        var sourceSchema = await _loader.LoadAsync(
            DataSource.Parse(source, _envManager), null, null, new Progress<string>(_ => { }), cancellationToken);
        var targetSchema = await _loader.LoadAsync(
            DataSource.Parse(target, _envManager), null, null, new Progress<string>(_ => { }), cancellationToken);

        var options = new ComparisonOptions();
        var result = _comparisonService.Compare(sourceSchema, targetSchema, options);

        // The name match ignores case, and an empty schema matches any schema, so 'users' returns
        // the first 'users' found in whatever schema.
        var diff = result.Differences.FirstOrDefault(d =>
            string.Equals(d.ObjectName, objectName, StringComparison.OrdinalIgnoreCase) &&
            (string.IsNullOrEmpty(objectSchema) || string.Equals(d.Schema, objectSchema, StringComparison.OrdinalIgnoreCase)));

        if (diff is null)
        {
            return new
            {
                objectRef = @object,
                found = false,
                message = $"Object '{@object}' was not found in the comparison results. It may be identical in both databases, or the object name may not exist."
            };
        }

        var changeType = diff.DiffType switch
        {
            DiffType.Added => "added",
            DiffType.Removed => "removed",
            DiffType.Modified => "modified",
            DiffType.Identical => "identical",
            _ => "unknown"
        };

        // The full script for both schemas is built only to cut out this object's part, without
        // transaction wrapping; any exception leaves migrationFragment null while the rest of the
        // answer is still returned.
        string? migrationFragment = null;
        try
        {
            var scriptOptions = new ScriptGeneratorOptions { WrapTransaction = false };
            var script = _scriptGenerator.GenerateScript(sourceSchema, targetSchema, options, scriptOptions, new Progress<string>(_ => { }));

            migrationFragment = ExtractObjectSection(script, objectName, objectSchema);
        }
        catch
        {
            // Script generation may fail for edge cases; ignore and return null fragment
        }

        return new
        {
            objectRef = @object,
            objectType = diff.ObjectType,
            diffType = diff.DiffType.ToString().ToLowerInvariant(),
            changeType,
            source = sourceSchema.Name,
            target = targetSchema.Name,
            propertyDiffs = diff.PropertyDiffs?.Select(p => new
            {
                property = p.PropertyName,
                sourceValue = p.SourceValue,
                sourceValInner = p.SourceValue,
                targetValue = p.TargetValue,
                targetValInner = p.TargetValue
            }).ToList(),
            migrationFragment
        };
    }

    /// <summary>
    /// Splits at the last dot: 'public.users' gives ('public', 'users'), 'a.b.c' gives ('a.b',
    /// 'c'), and 'users' gives an empty schema, which the caller treats as any schema.
    /// </summary>
    private static (string Schema, string Name) ParseObjectRef(string objectRef)
    {
        var dotIndex = objectRef.LastIndexOf('.');
        if (dotIndex < 0)
            return ("", objectRef);

        return (objectRef[..dotIndex], objectRef[(dotIndex + 1)..]);
    }

    /// <summary>
    /// A '-- ' comment that names the object as a whole word opens a section. The next '-- '
    /// comment closes it, unless it is a '-- ⚠' warning or an indented '--   ' continuation, both
    /// of which stay in the section. Each non-blank section is trimmed and kept, several are joined
    /// with a blank line, and null means none matched.
    /// </summary>
    private static string? ExtractObjectSection(string script, string objectName, string objectSchema)
    {
        var lines = script.Split('\n');
        var sections = new List<string>();
        var inSection = false;
        var section = new List<string>();

        foreach (var line in lines)
        {
            if (line.TrimStart().StartsWith("-- ") && !inSection)
            {
                // Leading dashes and spaces are stripped, so '-- Table public.users' is tested as
                // 'Table public.users'.
                var comment = line.Trim().TrimStart('-').Trim();
                if (string.IsNullOrEmpty(objectSchema)
                    ? ContainsName(comment, objectName)
                    : ContainsName(comment, $"{objectSchema}.{objectName}"))
                {
                    inSection = true;
                    section.Clear();
                    section.Add(line);
                }
            }
            else if (inSection)
            {
                if (line.TrimStart().StartsWith("-- ") && !line.TrimStart().StartsWith("-- ⚠") && !line.TrimStart().StartsWith("--   "))
                {
                    var fragment = string.Join('\n', section).Trim();
                    if (!string.IsNullOrWhiteSpace(fragment))
                        sections.Add(fragment);

                    inSection = false;
                    section.Clear();
                }
                else
                {
                    section.Add(line);
                }
            }
        }

        // A section still open when the script ends is kept as well.
        if (inSection && section.Count > 0)
        {
            var fragment = string.Join('\n', section).Trim();
            if (!string.IsNullOrWhiteSpace(fragment))
                sections.Add(fragment);
        }

        return sections.Count > 0 ? string.Join("\n\n", sections) : null;
    }

    /// <summary>
    /// Finds the name as a whole word, ignoring case: the characters before and after it must not
    /// be a letter, digit or underscore. For 'users', 'public.users' matches because '.' counts as
    /// a boundary, while 'users_log' does not, and the search retries one position further on.
    /// </summary>
    private static bool ContainsName(string text, string name)
    {
        var index = text.IndexOf(name, StringComparison.OrdinalIgnoreCase);
        while (index >= 0)
        {
            var end = index + name.Length;
            var startOk = index == 0 || !(char.IsLetterOrDigit(text[index - 1]) || text[index - 1] == '_');
            var endOk = end == text.Length || !(char.IsLetterOrDigit(text[end]) || text[end] == '_');
            if (startOk && endOk)
                return true;
            // Stops when no position is left after this match to search from.
            if (index + 1 >= text.Length)
                return false;
            index = text.IndexOf(name, index + 1, StringComparison.OrdinalIgnoreCase);
        }
        return false;
    }

    /// <summary>
    /// Inputs without '@' pass unless they parse to a DatabaseSource, so file sources stay usable
    /// while raw connection URIs are rejected once a list is set; '@' names must appear in the
    /// trimmed, case-insensitive comma list.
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
