/*
 * Compares two schemas and reports the differences. It loads an optional config file, merges its
 * environments into an EnvironmentManager and fills unset CLI options from it. It then parses
 * source and target, loads both through SchemaLoader with filters derived from ComparisonOptions,
 * and runs ComparisonService. Output is a migration script from ScriptGeneratorService for --sql
 * or sql format, otherwise a formatter from OutputFormatterFactory, written to a file or stdout.
 * Exit code is 0 when HasChanges is false, 1 otherwise, and 2 on parse errors or any exception.
 */
using GalteVel.Infrastructure;
using GalteVel.Output;
using GalteVel.Services;
using Spectre.Console;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

/// <summary>
/// Compare PostgreSQL database schemas
/// </summary>
public class DiffCommand : AsyncCommand<DiffSettings>
{
    /// <summary>
    /// Config defaults are written into settings before BuildComparisonOptions reads them, so
    /// explicit CLI values win and the config only fills gaps.
    /// </summary>
    public override async Task<int> ExecuteAsync(CommandContext context, DiffSettings settings)
    {
        try
        {
            // Load configuration from file if specified
            var configFile = ConfigFileLoader.Load(settings.ConfigFile);
            // Created even without a config file so that source and target strings still resolve
            // through it; config environments are merged only when a file loads.
            var envManager = new EnvironmentManager();
            if (configFile != null)
            {
                // Merge with environment manager
                ConfigFileLoader.MergeWithEnvironmentManager(configFile, envManager);

                // Apply config file settings as defaults
                ApplyConfigDefaults(settings, configFile);
            }

            var schemaLoader = new SchemaLoader();
            var comparisonService = new ComparisonService();

            // Parse sources using the environment manager
            DataSource sourceData, targetData;
            // A bad source or target prints a message and returns 2 before any schema is loaded.
            try
            {
                sourceData = DataSource.Parse(settings.Source, envManager);
                targetData = DataSource.Parse(settings.Target, envManager);
            }
            catch (Exception ex)
            {
                AnsiConsole.MarkupLine($"[red]Error:[/] {Markup.Escape(ex.Message)}");
                return 2;
            }

            // Determine output format
            var format = settings.Sql ? OutputFormat.Sql :
                         settings.Quiet ? OutputFormat.Quiet :
                         OutputFormatExtensions.Parse(settings.Format);

            // Parse comparison options
            var options = BuildComparisonOptions(settings);
            // Loading and comparing both take their filters from the same ComparisonOptions, and
            // GenerateScript receives the same options too.
            var filterOptions = options.ToObjectTypeFilterOptions();
            var snapshotOptions = options.ToSnapshotOptions();

            LoadedSchema source;
            LoadedSchema target;

            // If not using progress bars (--no-progress or machine-readable output), load without status
            if (settings.NoProgress || settings.Sql ||
                format == OutputFormat.Json || format == OutputFormat.Quiet ||
                format == OutputFormat.JUnit || format == OutputFormat.Sql)
            {
                // For --no-progress, --sql, or json, quiet, junit and sql formats, schemas load
                // one after another with no status display, so stdout holds only the result.
                source = await schemaLoader.LoadAsync(sourceData, filterOptions, snapshotOptions);
                target = await schemaLoader.LoadAsync(targetData, filterOptions, snapshotOptions);
            }
            else
            {
                // Human readable with progress bars - use Spectre's progress display
                await AnsiConsole.Status()
                    .StartAsync("Loading schemas...", async ctx =>
                    {
                        // The status text names each source as it loads.
                        ctx.Status($"Loading {sourceData.DisplayName}...");
                        source = await schemaLoader.LoadAsync(sourceData, filterOptions, snapshotOptions);

                        ctx.Status($"Loading {targetData.DisplayName}...");
                        target = await schemaLoader.LoadAsync(targetData, filterOptions, snapshotOptions);
                    });

                source = await schemaLoader.LoadAsync(sourceData, filterOptions, snapshotOptions);
                target = await schemaLoader.LoadAsync(targetData, filterOptions, snapshotOptions);
            }

            // Perform comparison
            ComparisonResultSummary result;
            if (settings.NoProgress || settings.Sql ||
                format == OutputFormat.Json || format == OutputFormat.Quiet ||
                format == OutputFormat.JUnit || format == OutputFormat.Sql)
            {
                // A no-op progress sink satisfies Compare's parameter while printing nothing.
                var silentProgress = new Progress<string>(_ => { });
                result = comparisonService.Compare(source, target, options, silentProgress);
            }
            else
            {
                result = await AnsiConsole.Status()
                    .StartAsync("Comparing schemas...", async ctx =>
                    {
                        var progress = new Progress<string>(msg => ctx.Status(msg));
                        // Compare is synchronous; Task.Run keeps it off the status display's
                        // thread so the spinner keeps refreshing, and each progress message is
                        // forwarded to ctx.Status.
                        return await Task.Run(() => comparisonService.Compare(source, target, options, progress));
                    });
            }

            // A missing .sql pre or post script throws FileNotFoundException, which the outer
            // handler turns into exit code 2.
            var preScript = await ResolveScriptContentAsync(settings.PreScript);
            var postScript = await ResolveScriptContentAsync(settings.PostScript);

            // Handle SQL output
            if (settings.Sql || format == OutputFormat.Sql)
            {
                var scriptGenerator = new ScriptGeneratorService();
                var scriptOptions = new ScriptGeneratorOptions
                {
                    WrapTransaction = settings.WrapTransaction,
                    PreScript = preScript,
                    PostScript = postScript,
                    IncludeProgressLogging = false
                };
                // The script is generated from the loaded schemas and options, not from the
                // comparison result, with a null progress.
                var script = scriptGenerator.GenerateScript(source, target, options, scriptOptions, null);

                if (!string.IsNullOrEmpty(settings.OutputFile))
                {
                    await File.WriteAllTextAsync(settings.OutputFile, script);
                    if (!settings.Quiet)
                    {
                        AnsiConsole.MarkupLine($"[green]Script written to:[/] {settings.OutputFile}");
                    }
                }
                else
                {
                    // Console.Write sends the raw script text so it can be piped.
                    Console.Write(script);
                }

                return result.Stats.HasChanges != false ? 1 : 0;
            }

            var formatterOptions = new OutputFormatterOptions
            {
                WrapTransaction = settings.WrapTransaction,
                PreScript = preScript,
                PostScript = postScript
            };
            // Wrap and pre/post script settings also go to the formatter, not only to the SQL
            // path.
            var formatter = OutputFormatterFactory.Create(format, formatterOptions);

            if (!string.IsNullOrEmpty(settings.OutputFile))
            {
                // The StreamWriter creates or overwrites the file and is disposed, which flushes
                // it, at the end of this block.
                await using var writer = new StreamWriter(settings.OutputFile);
                formatter.WriteResult(result, writer);
                if (!settings.Quiet)
                {
                    AnsiConsole.MarkupLine($"[green]Output written to:[/] {settings.OutputFile}");
                }
            }
            else
            {
                formatter.WriteResult(result, Console.Out);
            }

            return result.Stats.HasChanges != false ? 1 : 0;
        }
        catch (Exception ex)
        {
            // Any other failure prints the full exception through Spectre and returns 2.
            AnsiConsole.WriteException(ex);
            return 2;
        }
    }

    /// <summary>
    /// Resolves script content from either a file path or inline content.
    /// If the input ends with .sql, reads from file (which must exist).
    /// Otherwise, treats the input as inline script content.
    /// </summary>
    private static async Task<string?> ResolveScriptContentAsync(string? input)
    {
        // Null, empty or whitespace input yields null, meaning no pre or post script. Otherwise
        // "setup.sql" must exist, and "SET search_path TO app;" is returned unchanged.
        if (string.IsNullOrWhiteSpace(input))
            return null;

        // Check if it's a file path
        if (input.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
        {
            if (File.Exists(input))
            {
                return await File.ReadAllTextAsync(input);
            }
            throw new FileNotFoundException($"Script file not found: {input}", input);
        }

        // Treat as inline content
        return input;
    }

    /// <summary>
    /// Mutates settings in place, and never over a non-empty CLI value. Config lists are joined
    /// with "," into the CLI's text form, e.g. Ignore [owner, comments] becomes "owner,comments",
    /// which BuildComparisonOptions later splits again.
    /// </summary>
    private static void ApplyConfigDefaults(DiffSettings settings, ConfigFile config)
    {
        // Apply comparison settings from config if CLI options not set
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

        // Apply output settings from config
        if (config.Output != null && settings.Format == "human")
        {
            // Format is replaced only while it still equals the default "human", so an explicit
            // --format human is also replaced by the config value.
            if (!string.IsNullOrEmpty(config.Output.Format))
                settings.Format = config.Output.Format;
        }

        // Apply script settings from config
        if (config.Script != null)
        {
            // The config can only switch WrapTransaction on, never off.
            if (!settings.WrapTransaction && config.Script.WrapTransaction)
                settings.WrapTransaction = true;

            if (string.IsNullOrEmpty(settings.PreScript) && !string.IsNullOrEmpty(config.Script.PreScript))
                settings.PreScript = config.Script.PreScript;

            if (string.IsNullOrEmpty(settings.PostScript) && !string.IsNullOrEmpty(config.Script.PostScript))
                settings.PostScript = config.Script.PostScript;
        }
    }

    /// <summary>
    /// The six default ignore flags start true, or all false under --no-ignore-defaults, and
    /// --ignore tokens can only set flags to true. So --no-ignore-defaults with --ignore owner
    /// ignores owner alone, and unknown tokens are skipped silently.
    /// </summary>
    private static ComparisonOptions BuildComparisonOptions(DiffSettings settings)
    {
        var options = new ComparisonOptions();

        if (settings.NoIgnoreDefaults)
        {
            options.IgnoreOwner = false;
            options.IgnoreTablespace = false;
            options.IgnorePrivileges = false;
            options.IgnoreColumnOrder = false;
            options.IgnoreWhitespace = false;
            options.IgnoreComments = false;
        }
        else
        {
            options.IgnoreOwner = true;
            options.IgnoreTablespace = true;
            options.IgnorePrivileges = true;
            options.IgnoreColumnOrder = true;
            options.IgnoreWhitespace = true;
            options.IgnoreComments = true;
        }

        // Parse --ignore options
        if (!string.IsNullOrEmpty(settings.Ignore))
        {
            // Tokens are trimmed and lowercased, so " Owner , COMMENTS" yields "owner" and
            // "comments".
            var ignores = settings.Ignore.Split(',').Select(s => s.Trim().ToLowerInvariant());
            foreach (var ignore in ignores)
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

        // Schema filtering
        options.SchemaFilter = settings.Schema;
        // Schema filters pass through as raw text for ComparisonOptions to interpret.
        options.ExcludeSchemas = settings.ExcludeSchemas;

        // Object type filtering
        if (!string.IsNullOrEmpty(settings.OnlyTypes))
        {
            // --only names are normalized to singular forms and stored in a case-insensitive set.
            options.ObjectTypes = settings.OnlyTypes
                .Split(',')
                .Select(s => NormalizeObjectType(s.Trim()))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        // Name filtering
        options.IncludePattern = settings.IncludePattern;
        options.ExcludePattern = settings.ExcludePattern;

        return options;
    }

    internal static string NormalizeObjectType(string input)
    {
        // Lowercases and strips underscores, then maps plurals and aliases to one name each.
        // "Foreign_Tables" becomes "foreigntables" and then "foreigntable", and "type" becomes
        // "compositetype". Any other text, such as the singular "table", is returned in its
        // normalized form.
        var normalized = input.Trim().ToLowerInvariant().Replace("_", "");
        return normalized switch
        {
            "tables" => "table",
            "views" => "view",
            "materializedviews" or "mviews" or "mview" => "materializedview",
            "triggers" => "trigger",
            "functions" => "function",
            "procedures" => "procedure",
            "indexes" => "index",
            "sequences" => "sequence",
            "types" or "type" => "compositetype",
            "domains" => "domain",
            "enums" => "enum",
            "extensions" => "extension",
            "schemas" => "schema",
            "collations" => "collation",
            "casts" => "cast",
            "conversions" => "conversion",
            "eventtriggers" => "eventtrigger",
            "foreigndatawrappers" => "foreigndatawrapper",
            "operators" => "operator",
            "operatorfamilies" => "operatorfamily",
            "foreignservers" => "foreignserver",
            "textsearchparsers" => "textsearchparser",
            "textsearchtemplates" => "textsearchtemplate",
            "textsearchdictionaries" => "textsearchdictionary",
            "textsearchconfigurations" => "textsearchconfiguration",
            "usermappings" => "usermapping",
            "publications" => "publication",
            "subscriptions" => "subscription",
            "statistics" => "statistics",
            "policies" => "policy",
            "aggregates" => "aggregate",
            "foreigntables" => "foreigntable",
            "ranges" => "range",
            "roles" => "role",
            _ => normalized
        };
    }
}
