/*
 * Loads a source and a target schema, compares them and writes a report of the differences in
 * HTML, Markdown or JSON to the output file. Values from the optional config file fill only the
 * filter settings left empty on the command line, and this happens before the settings are turned
 * into comparison options. An unknown format throws inside the try block, so it ends in the same
 * error path as a failed load. The exit code is 0 when the schemas match, 1 when they differ and 2
 * on any exception.
 */
using System.Text;
using System.Text.Json;
using Spectre.Console;
using Spectre.Console.Cli;
using GalteVel.Infrastructure;
using GalteVel.Output;
using GalteVel.Services;

namespace GalteVel.Commands;

/// <summary>
/// Generate detailed HTML/Markdown/JSON report of schema differences.
/// </summary>
public class ReportCommand : AsyncCommand<ReportSettings>
{
    /// <summary>
    /// Runs the steps in a fixed order: config, data sources, options, loading, comparison,
    /// optional script, rendering and writing. Each step uses the output of the one before it.
    /// </summary>
    public override async Task<int> ExecuteAsync(CommandContext context, ReportSettings settings)
    {
        try
        {
            // The same manager instance is passed to the config merge and to both DataSource.Parse
            // calls, so both sources are resolved against the merged state.
            var envManager = new EnvironmentManager(null);
            var config = ConfigFileLoader.Load(settings.ConfigFile);
            // With no config file, the settings are used exactly as they were parsed from the
            // command line.
            if (config != null)
            {
                ConfigFileLoader.MergeWithEnvironmentManager(config, envManager);
                // Must run before BuildComparisonOptions below, because that method reads the
                // filter fields this call may fill in.
                ApplyConfigDefaults(settings, config);
            }

            var schemaLoader = new SchemaLoader();
            var comparisonService = new ComparisonService();

            var sourceData = DataSource.Parse(settings.Source, envManager);
            var targetData = DataSource.Parse(settings.Target, envManager);
            
            // Both the object-type filter and the snapshot options come from this one options
            // object, so the source and target are loaded with identical filtering.
            var options = BuildComparisonOptions(settings);
            var filterOptions = options.ToObjectTypeFilterOptions();
            var snapOptions = options.ToSnapshotOptions();

            // The null-forgiving placeholders are needed because the compiler cannot see that the
            // status lambda assigns these variables. Both branches below assign both of them
            // before they are used.
            LoadedSchema source = null!;
            LoadedSchema target = null!;
            
            if (!settings.Quiet)
            {
                // The spinner wraps the same two loads as the quiet branch. The source is loaded
                // first and the target second, with the status text updated before each one.
                await AnsiConsole.Status().StartAsync("Loading schemas...", async ctx =>
                {
                    ctx.Status($"Loading {sourceData.DisplayName}...");
                    source = await schemaLoader.LoadAsync(sourceData, filterOptions, snapOptions);
                    ctx.Status($"Loading {targetData.DisplayName}...");
                    target = await schemaLoader.LoadAsync(targetData, filterOptions, snapOptions);
                });
            }
            else
            {
                source = await schemaLoader.LoadAsync(sourceData, filterOptions, snapOptions);
                target = await schemaLoader.LoadAsync(targetData, filterOptions, snapOptions);
            }

            if (!settings.Quiet)
            {
                AnsiConsole.MarkupLine("Comparing schemas...");
            }

            // The progress callback discards every message, so the comparison runs without console
            // output from this command.
            var progress = new Progress<string>(_ => { });
            var result = comparisonService.Compare(source, target, options, progress);

            // Generate script if requested
            string? script = null;
            // A script is produced only when it was requested and there is at least one change, so
            // a request on identical schemas leaves script null. The report writers then leave out
            // the script section.
            if (settings.IncludeScript && result.Stats.HasChanges)
            {
                var scriptGenerator = new ScriptGeneratorService();
                var scriptOptions = new ScriptGeneratorOptions
                {
                    WrapTransaction = true
                };
                // The script comes from the loaded schemas and the comparison options, not from
                // the comparison result, and it is wrapped in a transaction.
                script = scriptGenerator.GenerateScript(source, target, options, scriptOptions);
            }

            // Generate report content
            var reportContent = settings.Format.ToLowerInvariant() switch
            {
                "html" => GenerateHtmlReport(result, script, settings),
                "markdown" or "md" => GenerateMarkdownReport(result, script, settings),
                "json" => GenerateJsonReport(result, script, settings),
                _ => throw new ArgumentException($"Unknown format: {settings.Format}")
            };

            // Write to file
            await File.WriteAllTextAsync(settings.OutputFile, reportContent);
            
            if (!settings.Quiet)
            {
                AnsiConsole.MarkupLine($"[green]Report generated:[/] {Markup.Escape(settings.OutputFile)}");
                AnsiConsole.MarkupLine($"  Format: {settings.Format}");
                // The size is read back from the file on disk after the write has finished.
                AnsiConsole.MarkupLine($"  Size: {new FileInfo(settings.OutputFile).Length:N0} bytes");
            }

            // A successful report still returns 1 when differences exist, so callers can tell
            // "differs" apart from "failed" (2).
            return result.Stats.HasChanges ? 1 : 0;
        }
        catch (Exception ex)
        {
            // The message is escaped so that square brackets in it, such as those in a file path
            // or SQL text, are not parsed as Spectre markup.
            AnsiConsole.MarkupLine($"[red]Error:[/] {Markup.Escape(ex.Message)}");
            return 2;
        }
    }

    /// <summary>
    /// The command-line value always wins. A config list is used only when the matching setting is
    /// null or empty and the list has at least one entry. For example, an empty Ignore with a
    /// config list of owner and comments becomes "owner,comments", which BuildComparisonOptions
    /// later splits again.
    /// </summary>
    private static void ApplyConfigDefaults(ReportSettings settings, ConfigFile config)
    {
        if (config.Comparison != null)
        {
            if (string.IsNullOrEmpty(settings.Ignore) && config.Comparison.Ignore?.Count > 0)
                settings.Ignore = string.Join(",", config.Comparison.Ignore);
            if (string.IsNullOrEmpty(settings.ExcludeSchemas) && config.Comparison.ExcludeSchemas?.Count > 0)
                settings.ExcludeSchemas = string.Join(",", config.Comparison.ExcludeSchemas);
            if (string.IsNullOrEmpty(settings.ExcludePattern) && config.Comparison.ExcludePatterns?.Count > 0)
                settings.ExcludePattern = string.Join(",", config.Comparison.ExcludePatterns);
            if (string.IsNullOrEmpty(settings.IncludePattern) && config.Comparison.IncludePatterns?.Count > 0)
                settings.IncludePattern = string.Join(",", config.Comparison.IncludePatterns);
            if (string.IsNullOrEmpty(settings.OnlyTypes) && config.Comparison.Only?.Count > 0)
                settings.OnlyTypes = string.Join(",", config.Comparison.Only);
        }
    }

    /// <summary>
    /// Turns the string settings into a ComparisonOptions object. The schema and pattern filters
    /// are copied through unchanged, while the type and ignore lists are parsed from
    /// comma-separated text.
    /// </summary>
    private static ComparisonOptions BuildComparisonOptions(ReportSettings settings)
    {
        var options = new ComparisonOptions
        {
            SchemaFilter = settings.Schema,
            ExcludeSchemas = settings.ExcludeSchemas,
            IncludePattern = settings.IncludePattern,
            ExcludePattern = settings.ExcludePattern
        };

        if (!string.IsNullOrEmpty(settings.OnlyTypes))
        {
            // Empty entries from stray commas are dropped, each type name is normalized with the
            // same helper the diff command uses, and the set removes duplicates left after
            // normalization.
            options.ObjectTypes = settings.OnlyTypes.Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(DiffCommand.NormalizeObjectType)
                .ToHashSet();
        }

        if (!string.IsNullOrEmpty(settings.Ignore))
        {
            // Each token is trimmed and lower-cased before matching, so " Owner , CASE" sets
            // IgnoreOwner and IgnoreCase. A token that matches no case has no effect and raises no
            // error.
            foreach (var ignore in settings.Ignore.Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim().ToLowerInvariant()))
            {
                switch (ignore)
                {
                    case "owner": options.IgnoreOwner = true; break;
                    case "tablespace": options.IgnoreTablespace = true; break;
                    case "privileges": options.IgnorePrivileges = true; break;
                    case "comments": options.IgnoreComments = true; break;
                    case "whitespace": options.IgnoreWhitespace = true; break;
                    case "column-order": options.IgnoreColumnOrder = true; break;
                    case "case": options.IgnoreCase = true; break;
                    case "defaults": options.IgnoreDefaults = true; break;
                    case "statistics": options.IgnoreStatistics = true; break;
                    case "partitions": options.IgnorePartitions = true; break;
                }
            }
        }

        return options;
    }

    /// <summary>
    /// Builds a self-contained HTML page with inline CSS. Every text value that comes from the
    /// schemas, the settings or the script goes through HtmlEncode, while numeric stats are
    /// inserted directly.
    /// </summary>
    private static string GenerateHtmlReport(ComparisonResultSummary result, string? script, ReportSettings settings)
    {
        // A custom title replaces the default, otherwise it is built from the two source names,
        // for example "Schema Comparison: dev → prod".
        var title = settings.Title ?? $"Schema Comparison: {result.SourceName} → {result.TargetName}";
        var sb = new StringBuilder();

        sb.AppendLine("<!DOCTYPE html>");
        sb.AppendLine("<html lang=\"en\">");
        sb.AppendLine("<head>");
        sb.AppendLine("  <meta charset=\"UTF-8\">");
        sb.AppendLine("  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">");
        sb.AppendLine($"  <title>{HtmlEncode(title)}</title>");
        sb.AppendLine("  <style>");
        sb.AppendLine(GetCssStyles());
        sb.AppendLine("  </style>");
        sb.AppendLine("</head>");
        sb.AppendLine("<body>");
        
        // Header
        sb.AppendLine("  <div class=\"header\">");
        sb.AppendLine($"    <h1>{HtmlEncode(title)}</h1>");
        // The timestamp is taken in UTC at render time, so two reports of the same comparison
        // never match byte for byte.
        sb.AppendLine($"    <p class=\"meta\">Generated: {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss UTC}</p>");
        sb.AppendLine("  </div>");

        // Summary
        sb.AppendLine("  <div class=\"summary\">");
        sb.AppendLine("    <h2>Summary</h2>");
        sb.AppendLine("    <div class=\"stats-grid\">");
        sb.AppendLine($"      <div class=\"stat\"><span class=\"label\">Source</span><span class=\"value\">{HtmlEncode(result.SourceName)}</span></div>");
        sb.AppendLine($"      <div class=\"stat\"><span class=\"label\">Target</span><span class=\"value\">{HtmlEncode(result.TargetName)}</span></div>");
        // F2 keeps two decimals, so a duration of 2.5 seconds shows as "2.50s".
        sb.AppendLine($"      <div class=\"stat\"><span class=\"label\">Duration</span><span class=\"value\">{result.Duration.TotalSeconds:F2}s</span></div>");
        sb.AppendLine($"      <div class=\"stat\"><span class=\"label\">Total Objects</span><span class=\"value\">{result.Stats.Total}</span></div>");
        sb.AppendLine($"      <div class=\"stat identical\"><span class=\"label\">Identical</span><span class=\"value\">{result.Stats.Identical}</span></div>");
        sb.AppendLine($"      <div class=\"stat added\"><span class=\"label\">Added</span><span class=\"value\">{result.Stats.Added}</span></div>");
        sb.AppendLine($"      <div class=\"stat modified\"><span class=\"label\">Modified</span><span class=\"value\">{result.Stats.Modified}</span></div>");
        sb.AppendLine($"      <div class=\"stat removed\"><span class=\"label\">Removed</span><span class=\"value\">{result.Stats.Removed}</span></div>");
        sb.AppendLine("    </div>");
        
        // Exactly one of the "identical" banner and the differences section appears, depending on
        // HasChanges.
        if (!result.Stats.HasChanges)
        {
            sb.AppendLine("    <div class=\"no-changes\">✓ Schemas are identical</div>");
        }
        sb.AppendLine("  </div>");

        // Differences
        if (result.Stats.HasChanges)
        {
            sb.AppendLine("  <div class=\"differences\">");
            sb.AppendLine("    <h2>Differences</h2>");
            
            // Identical entries are dropped, the rest are grouped by object type, and the groups
            // are ordered by type name. Each group becomes its own table.
            var diffsByType = result.Differences
                .Where(d => d.DiffType != DiffType.Identical)
                .GroupBy(d => d.ObjectType)
                .OrderBy(g => g.Key);

            foreach (var typeGroup in diffsByType)
            {
                sb.AppendLine("    <div class=\"diff-group\">");
                // Count() enumerates the group, and the heading shows how many changed objects of
                // that type the table below contains.
                sb.AppendLine($"      <h3>{HtmlEncode(typeGroup.Key)} ({typeGroup.Count()})</h3>");
                sb.AppendLine("      <table>");
                sb.AppendLine("        <thead><tr><th>Schema</th><th>Name</th><th>Status</th><th>Details</th></tr></thead>");
                sb.AppendLine("        <tbody>");
                
                // Rows in a group are sorted by schema and then by object name, so the row order
                // is stable between runs.
                foreach (var diff in typeGroup.OrderBy(d => d.Schema).ThenBy(d => d.ObjectName))
                {
                    // The lower-cased enum name, such as "modified", is used as the CSS class for
                    // both the row and the badge, matching the tr.modified and .status.modified
                    // rules in the stylesheet.
                    var statusClass = diff.DiffType.ToString().ToLowerInvariant();
                    var statusIcon = diff.DiffType switch
                    {
                        DiffType.Added => "➕",
                        DiffType.Removed => "➖",
                        DiffType.Modified => "✎",
                        _ => ""
                    };

                    string details = "";
                    // The HTML report lists every changed property, with missing values shown as
                    // the word null. For example "nullable: true → false, default: null → 0". The
                    // whole string is encoded at output.
                    if (settings.IncludeDetails && diff.PropertyDiffs?.Count > 0)
                    {
                        details = string.Join(", ", diff.PropertyDiffs.Select(p => 
                            $"{p.PropertyName}: {p.SourceValue ?? "null"} → {p.TargetValue ?? "null"}"));
                    }

                    sb.AppendLine($"        <tr class=\"{statusClass}\">");
                    sb.AppendLine($"          <td>{HtmlEncode(diff.Schema ?? "")}</td>");
                    sb.AppendLine($"          <td><code>{HtmlEncode(diff.ObjectName)}</code></td>");
                    sb.AppendLine($"          <td><span class=\"status {statusClass}\">{statusIcon} {diff.DiffType}</span></td>");
                    sb.AppendLine($"          <td class=\"details\">{HtmlEncode(details)}</td>");
                    sb.AppendLine("        </tr>");
                }
                
                sb.AppendLine("        </tbody>");
                sb.AppendLine("      </table>");
                sb.AppendLine("    </div>");
            }
            sb.AppendLine("  </div>");
        }

        // Script
        if (!string.IsNullOrEmpty(script))
        {
            // The whole script is encoded and placed in a pre block, so its line breaks are kept
            // and any angle brackets in the SQL show as text.
            sb.AppendLine("  <div class=\"script\">");
            sb.AppendLine("    <h2>Migration Script</h2>");
            sb.AppendLine($"    <pre><code>{HtmlEncode(script)}</code></pre>");
            sb.AppendLine("  </div>");
        }

        // Footer
        sb.AppendLine("  <div class=\"footer\">");
        sb.AppendLine("    <p>Generated by PostgresCompare CLI</p>");
        sb.AppendLine("  </div>");

        sb.AppendLine("</body>");
        sb.AppendLine("</html>");

        return sb.ToString();
    }

    /// <summary>
    /// Colors are defined once as CSS variables. A dark-mode media query overrides them, and a
    /// print query lets the script wrap instead of scrolling. The stat, status and row classes here
    /// match the class names written by GenerateHtmlReport.
    /// </summary>
    private static string GetCssStyles()
    {
        return @":root {
  --color-bg: #ffffff;
  --color-text: #1a1a1a;
  --color-border: #e0e0e0;
  --color-added: #22863a;
  --color-added-bg: #dcffe4;
  --color-removed: #cb2431;
  --color-removed-bg: #ffeef0;
  --color-modified: #e36209;
  --color-modified-bg: #fff5e6;
  --color-identical: #6a737d;
}

@media (prefers-color-scheme: dark) {
  :root {
    --color-bg: #0d1117;
    --color-text: #c9d1d9;
    --color-border: #30363d;
    --color-added: #3fb950;
    --color-added-bg: #1b4721;
    --color-removed: #f85149;
    --color-removed-bg: #5c1a1b;
    --color-modified: #d29922;
    --color-modified-bg: #3d2e00;
    --color-identical: #8b949e;
  }
}

* { box-sizing: border-box; margin: 0; padding: 0; }

body {
  font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, Oxygen, Ubuntu, sans-serif;
  line-height: 1.6;
  color: var(--color-text);
  background: var(--color-bg);
  max-width: 1200px;
  margin: 0 auto;
  padding: 2rem;
}

.header { margin-bottom: 2rem; border-bottom: 2px solid var(--color-border); padding-bottom: 1rem; }
.header h1 { font-size: 1.8rem; margin-bottom: 0.5rem; }
.header .meta { color: var(--color-identical); font-size: 0.9rem; }

.summary { margin-bottom: 2rem; }
.summary h2 { font-size: 1.4rem; margin-bottom: 1rem; }

.stats-grid {
  display: grid;
  grid-template-columns: repeat(auto-fit, minmax(150px, 1fr));
  gap: 1rem;
}

.stat {
  background: var(--color-border);
  padding: 1rem;
  border-radius: 8px;
  text-align: center;
}
.stat .label { display: block; font-size: 0.8rem; color: var(--color-identical); }
.stat .value { display: block; font-size: 1.5rem; font-weight: bold; }
.stat.added { background: var(--color-added-bg); }
.stat.added .value { color: var(--color-added); }
.stat.removed { background: var(--color-removed-bg); }
.stat.removed .value { color: var(--color-removed); }
.stat.modified { background: var(--color-modified-bg); }
.stat.modified .value { color: var(--color-modified); }

.no-changes {
  margin-top: 1rem;
  padding: 1rem;
  background: var(--color-added-bg);
  color: var(--color-added);
  border-radius: 8px;
  text-align: center;
  font-weight: bold;
}

.differences h2 { font-size: 1.4rem; margin-bottom: 1rem; }
.diff-group { margin-bottom: 2rem; }
.diff-group h3 { font-size: 1.1rem; margin-bottom: 0.5rem; border-bottom: 1px solid var(--color-border); padding-bottom: 0.5rem; }

table { width: 100%; border-collapse: collapse; font-size: 0.9rem; }
th, td { padding: 0.75rem; text-align: left; border-bottom: 1px solid var(--color-border); }
th { background: var(--color-border); font-weight: 600; }

tr.added { background: var(--color-added-bg); }
tr.removed { background: var(--color-removed-bg); }
tr.modified { background: var(--color-modified-bg); }

.status { padding: 0.25rem 0.5rem; border-radius: 4px; font-size: 0.8rem; font-weight: 500; }
.status.added { background: var(--color-added); color: white; }
.status.removed { background: var(--color-removed); color: white; }
.status.modified { background: var(--color-modified); color: white; }

code { font-family: 'SF Mono', Consolas, monospace; font-size: 0.85em; }
.details { font-size: 0.8rem; color: var(--color-identical); max-width: 300px; overflow: hidden; text-overflow: ellipsis; }

.script { margin-top: 2rem; }
.script h2 { font-size: 1.4rem; margin-bottom: 1rem; }
.script pre {
  background: #1e1e1e;
  color: #d4d4d4;
  padding: 1rem;
  border-radius: 8px;
  overflow-x: auto;
  font-size: 0.85rem;
  line-height: 1.5;
}

.footer {
  margin-top: 3rem;
  padding-top: 1rem;
  border-top: 1px solid var(--color-border);
  text-align: center;
  color: var(--color-identical);
  font-size: 0.8rem;
}

@media print {
  body { max-width: none; padding: 1rem; }
  .script pre { white-space: pre-wrap; word-wrap: break-word; }
}";
    }

    /// <summary>
    /// Produces the same sections as the HTML report in GitHub-style Markdown. Values are inserted
    /// without escaping, and object names are wrapped in backticks as inline code.
    /// </summary>
    private static string GenerateMarkdownReport(ComparisonResultSummary result, string? script, ReportSettings settings)
    {
        var title = settings.Title ?? $"Schema Comparison: {result.SourceName} → {result.TargetName}";
        var sb = new StringBuilder();

        sb.AppendLine($"# {title}");
        sb.AppendLine();
        sb.AppendLine($"*Generated: {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss UTC}*");
        sb.AppendLine();

        sb.AppendLine("## Summary");
        sb.AppendLine();
        sb.AppendLine("| Metric | Value |");
        sb.AppendLine("|--------|-------|");
        sb.AppendLine($"| Source | `{result.SourceName}` |");
        sb.AppendLine($"| Target | `{result.TargetName}` |");
        sb.AppendLine($"| Duration | {result.Duration.TotalSeconds:F2}s |");
        sb.AppendLine($"| Total Objects | {result.Stats.Total} |");
        sb.AppendLine($"| Identical | {result.Stats.Identical} |");
        sb.AppendLine($"| Added | {result.Stats.Added} |");
        sb.AppendLine($"| Modified | {result.Stats.Modified} |");
        sb.AppendLine($"| Removed | {result.Stats.Removed} |");
        sb.AppendLine();

        if (!result.Stats.HasChanges)
        {
            sb.AppendLine("> ✅ **Schemas are identical**");
            sb.AppendLine();
        }

        if (result.Stats.HasChanges)
        {
            sb.AppendLine("## Differences");
            sb.AppendLine();

            var diffsByType = result.Differences
                .Where(d => d.DiffType != DiffType.Identical)
                .GroupBy(d => d.ObjectType)
                .OrderBy(g => g.Key);

            foreach (var typeGroup in diffsByType)
            {
                sb.AppendLine($"### {typeGroup.Key} ({typeGroup.Count()})");
                sb.AppendLine();
                sb.AppendLine("| Schema | Name | Status | Details |");
                sb.AppendLine("|--------|------|--------|---------|");

                foreach (var diff in typeGroup.OrderBy(d => d.Schema).ThenBy(d => d.ObjectName))
                {
                    // The Modified icon is a pencil followed by the emoji variation selector
                    // U+FE0F, which asks for emoji rather than text display.
                    var statusIcon = diff.DiffType switch
                    {
                        DiffType.Added => "➕",
                        DiffType.Removed => "➖",
                        DiffType.Modified => "✏\uFE0F",
                        _ => ""
                    };

                    string details = "";
                    if (settings.IncludeDetails && diff.PropertyDiffs?.Count > 0)
                    {
                        // To keep table cells short, only property names are listed here, with no
                        // values, and at most three of them. An object with five changed
                        // properties shows three names and then " +2 more".
                        details = string.Join(", ", diff.PropertyDiffs.Take(3).Select(p => 
                            $"`{p.PropertyName}`"));
                        if (diff.PropertyDiffs.Count > 3)
                            details += $" +{diff.PropertyDiffs.Count - 3} more";
                    }

                    // A null schema becomes an empty cell, so the row still has four columns.
                    sb.AppendLine($"| {diff.Schema ?? ""} | `{diff.ObjectName}` | {statusIcon} {diff.DiffType} | {details} |");
                }
                sb.AppendLine();
            }
        }

        if (!string.IsNullOrEmpty(script))
        {
            sb.AppendLine("## Migration Script");
            sb.AppendLine();
            // The script goes into a fenced block tagged sql, so Markdown viewers highlight it as
            // SQL.
            sb.AppendLine("```sql");
            sb.AppendLine(script);
            sb.AppendLine("```");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Builds an anonymous object and serializes it with indentation. The differences query is
    /// enumerated only during serialization, and Identical entries are left out as they are in the
    /// other formats.
    /// </summary>
    private static string GenerateJsonReport(ComparisonResultSummary result, string? script, ReportSettings settings)
    {
        var report = new
        {
            title = settings.Title ?? $"Schema Comparison: {result.SourceName} → {result.TargetName}",
            generated = DateTime.UtcNow,
            source = result.SourceName,
            target = result.TargetName,
            durationMs = result.Duration.TotalMilliseconds,
            summary = new
            {
                total = result.Stats.Total,
                identical = result.Stats.Identical,
                added = result.Stats.Added,
                modified = result.Stats.Modified,
                removed = result.Stats.Removed,
                hasChanges = result.Stats.HasChanges
            },
            differences = result.Differences
                .Where(d => d.DiffType != DiffType.Identical)
                .Select(d => new
                {
                    type = d.ObjectType,
                    schema = d.Schema,
                    name = d.ObjectName,
                    diffType = d.DiffType.ToString(),
                    details = settings.IncludeDetails ? d.PropertyDiffs : null
                }),
            script = settings.IncludeScript ? script : null
        };

        // When IncludeDetails is off, details is serialized as null rather than left out. The
        // script property is null unless it was both requested and generated.
        return JsonSerializer.Serialize(report, new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        });
    }

    /// <summary>
    /// Null and empty input both give an empty string. Other text is passed to
    /// WebUtility.HtmlEncode, which escapes characters such as &lt;, &gt;, &amp; and quotes so the
    /// values cannot break the page markup.
    /// </summary>
    private static string HtmlEncode(string? text)
    {
        if (string.IsNullOrEmpty(text)) return "";
        return System.Net.WebUtility.HtmlEncode(text);
    }
}
