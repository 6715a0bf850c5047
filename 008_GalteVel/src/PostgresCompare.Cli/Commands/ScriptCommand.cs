/*
 * Implements a command that compares two PostgreSQL schema sources and emits a migration script
 * between them. ExecuteAsync loads an optional config file and merges its environments into an
 * EnvironmentManager. It copies the config's comparison and script values into any settings left
 * empty. It then parses both sources, resolves the pre/post scripts, builds ComparisonOptions,
 * loads both schemas and hands them to ScriptGeneratorService. Config defaults must be applied
 * before the script and option helpers run, because those helpers read only the settings object.
 * The script goes to a file or stdout; parse failures and any thrown exception end with exit code
 * 2.
 */
using Comparison.Comparers;
using GalteVel.Infrastructure;
using GalteVel.Services;
using ScriptPlanning;
using Spectre.Console;
using Spectre.Console.Cli;
using System.ComponentModel;

namespace GalteVel.Commands;

/// <summary>
/// Spectre.Console.Cli binds this from two positional arguments and named options. The comparison
/// options are comma-separated strings that BuildComparisonOptions splits later. When they are left
/// empty, ApplyConfigDefaults may fill them from the config file, so command-line values take
/// precedence.
/// </summary>
public class ScriptSettings : CommandSettings
{

    [CommandArgument(0, "<source>")]
    [Description("Source: postgres://... URI, environment name, .json snapshot, or .sql file")]
    public required string Source { get; set; }

    [CommandArgument(1, "<target>")]
    [Description("Target: postgres://... URI, environment name, .json snapshot, or .sql file")]
    public required string Target { get; set; }

    // Script output options
    [CommandOption("-o|--output <FILE>")]
    [Description("Output file path (default: stdout)")]
    public string? OutputFile { get; set; }

    [CommandOption("--no-transaction")]
    [Description("Don't wrap script in transaction")]
    public bool NoTransaction { get; set; }

    /// <summary>
    /// Defaults to true and is ANDed with !NoTransaction when the script options are built, so
    /// --no-transaction turns wrapping off even though this flag stays true.
    /// </summary>
    [CommandOption("--wrap-transaction")]
    [Description("Wrap script in BEGIN/COMMIT transaction (default: true)")]
    [DefaultValue(true)]
    public bool WrapTransaction { get; set; } = true;

    /// <summary>
    /// When set, a DO block calling pg_try_advisory_lock and pg_advisory_unlock is placed ahead of
    /// the pre-script; it raises an exception if the lock cannot be taken.
    /// </summary>
    [CommandOption("--dry-run-checks")]
    [Description("Add pre-flight checks before each operation")]
    public bool DryRunChecks { get; set; }

    [CommandOption("--progress-logging")]
    [Description("Include RAISE NOTICE statements for progress tracking")]
    public bool ProgressLogging { get; set; }

    /// <summary>
    /// Either literal SQL or, when the value ends in .sql, a path to a file that must exist; see
    /// ResolveScriptContentAsync.
    /// </summary>
    [CommandOption("--pre-script <SCRIPT_OR_FILE>")]
    [Description("SQL script to run before migration (or path to .sql file)")]
    public string? PreScript { get; set; }

    [CommandOption("--post-script <SCRIPT_OR_FILE>")]
    [Description("SQL script to run after migration (or path to .sql file)")]
    public string? PostScript { get; set; }

    /// <summary>
    /// Matched case-insensitively in ExecuteAsync: to-source, tosource and reverse pick
    /// DeployingToX, and any other text, typos included, falls back to DeployingToY.
    /// </summary>
    [CommandOption("--direction <DIRECTION>")]
    [Description("Script direction: to-target (default) or to-source")]
    [DefaultValue("to-target")]
    public string Direction { get; set; } = "to-target";

    // Comparison options (same as compare command)
    [CommandOption("-s|--schema <SCHEMA>")]
    [Description("Compare only specific schema(s), comma-separated")]
    public string? Schema { get; set; }

    [CommandOption("--only <TYPES>")]
    [Description("Compare only specific object types: tables,views,functions,...")]
    public string? OnlyTypes { get; set; }

    [CommandOption("--exclude-schema <PATTERN>")]
    [Description("Exclude schemas matching pattern (supports wildcards)")]
    public string? ExcludeSchemas { get; set; }

    [CommandOption("--include <PATTERN>")]
    [Description("Include only objects matching pattern")]
    public string? IncludePattern { get; set; }

    [CommandOption("--exclude-pattern <PATTERN>")]
    [Description("Exclude objects matching pattern")]
    public string? ExcludePattern { get; set; }

    /// <summary>
    /// Besides the five listed values, BuildComparisonOptions also accepts column-order, case,
    /// defaults, statistics and partitions; unknown words are ignored.
    /// </summary>
    [CommandOption("--ignore <OPTIONS>")]
    [Description("Ignore: owner,tablespace,privileges,comments,whitespace")]
    public string? Ignore { get; set; }

    [CommandOption("-q|--quiet")]
    [Description("Suppress progress output")]
    public bool Quiet { get; set; }

    [CommandOption("-c|--config <FILE>")]
    [Description("Path to config file (default: pgc.yaml)")]
    public string? ConfigFile { get; set; }
}

public class ScriptCommand : AsyncCommand<ScriptSettings>
{
    public override async Task<int> ExecuteAsync(CommandContext context, ScriptSettings settings)
    {
        try
        {
            // Load config file if specified or present
            var config = ConfigFileLoader.Load(settings.ConfigFile);
            var environmentManager = new EnvironmentManager();
            
            // Apply config environments
            if (config != null)
            {
                // Merging happens before DataSource.Parse so that environment names defined in the
                // config can be resolved for the source and the target.
                ConfigFileLoader.MergeWithEnvironmentManager(config, environmentManager);
                ApplyConfigDefaults(settings, config);
            }
            
            // Parse sources
            DataSource sourceData, targetData;
            try
            {
                sourceData = DataSource.Parse(settings.Source, environmentManager);
                targetData = DataSource.Parse(settings.Target, environmentManager);
            }
            catch (Exception ex)
            {
                // Markup.Escape keeps square brackets in the exception text from being read as
                // Spectre markup.
                AnsiConsole.MarkupLine($"[red]Error:[/] {Markup.Escape(ex.Message)}");
                return 2;
            }

            // Load pre/post scripts
            var preScript = await ResolveScriptContentAsync(settings.PreScript);
            var postScript = await ResolveScriptContentAsync(settings.PostScript);

            // Add dry-run checks if requested
            if (settings.DryRunChecks)
            {
                var dryRunCheck = @"-- Pre-flight checks
DO $$
BEGIN
    -- Verify we can acquire locks
    IF NOT pg_try_advisory_lock(12345) THEN
        RAISE EXCEPTION 'Could not acquire advisory lock - another migration may be running';
    END IF;
    PERFORM pg_advisory_unlock(12345);
    
    -- Add custom validation logic here
    RAISE NOTICE 'Pre-flight checks passed';
END $$;

";
                // Prepended so the lock probe runs before any user pre-script; if preScript is
                // null, the concatenation yields just the check block.
                preScript = dryRunCheck + preScript;
            }

            var options = BuildComparisonOptions(settings);
            var schemaLoader = new SchemaLoader();

            // Build filter and snapshot options for loading
            var filterOptions = options.ToObjectTypeFilterOptions();
            var snapOptions = options.ToSnapshotOptions();

            // Load schemas (with spinner for networked sources if not quiet)
            LoadedSchema source = null!, target = null!;
            if (settings.Quiet)
            {
                source = await schemaLoader.LoadAsync(sourceData, filterOptions: filterOptions, snapshotOptions: snapOptions);
                target = await schemaLoader.LoadAsync(targetData, filterOptions: filterOptions, snapshotOptions: snapOptions);
            }
            else
            {
                await AnsiConsole.Status()
                    .StartAsync("Loading schemas...", async ctx =>
                    {
                        ctx.Status($"Loading {sourceData.DisplayName}...");
                        source = await schemaLoader.LoadAsync(sourceData, filterOptions: filterOptions, snapshotOptions: snapOptions);
                        ctx.Status($"Loading {targetData.DisplayName}...");
                        target = await schemaLoader.LoadAsync(targetData, filterOptions: filterOptions, snapshotOptions: snapOptions);
                    });
            }

            // Determine scripting direction
            var direction = settings.Direction.ToLowerInvariant() switch
            {
                "to-source" or "tosource" or "reverse" => ScriptingDirection.DeployingToX,
                _ => ScriptingDirection.DeployingToY
            };

            // Generate script
            var scriptGenerator = new ScriptGeneratorService();
            var scriptOptions = new ScriptGeneratorOptions
            {
                WrapTransaction = settings.WrapTransaction && !settings.NoTransaction,
                PreScript = preScript,
                PostScript = postScript,
                IncludeProgressLogging = settings.ProgressLogging,
                Direction = direction
            };

            string script;
            if (settings.Quiet)
            {
                script = scriptGenerator.GenerateScript(source, target, options, scriptOptions);
            }
            else
            {
                script = await AnsiConsole.Status()
                    .StartAsync("Generating migration script...", async ctx =>
                    {
                        // Generation runs through Task.Run so the status callback awaits work on
                        // the thread pool instead of computing the script inline while the spinner
                        // is shown.
                        return await Task.Run(() => scriptGenerator.GenerateScript(source, target, options, scriptOptions));
                    });
            }

            // Output
            if (!string.IsNullOrEmpty(settings.OutputFile))
            {
                await File.WriteAllTextAsync(settings.OutputFile, script);
                if (!settings.Quiet)
                {
                    AnsiConsole.MarkupLine($"[green]✓[/] Script saved to [blue]{settings.OutputFile}[/]");
                    var lineCount = script.Split('\n').Length;
                    // Counts semicolons, hence the ~ in the message. For example, "A;B;" splits
                    // into three parts, giving 2; semicolons inside function bodies or string
                    // literals are counted too.
                    var statementCount = script.Split(';').Length - 1;
                    AnsiConsole.MarkupLine($"  [dim]Lines: {lineCount}, Statements: ~{statementCount}[/]");
                }
            }
            else
            {
                // Without --output the script goes to stdout with no status lines after it, even
                // when not quiet.
                Console.Write(script);
            }

            // Exit code: 0 = success (migration script generated), 2 = error
            return script.Contains("No changes detected") ? 0 : 1;
        }
        catch (Exception ex)
        {
            // Catches everything not handled earlier, including FileNotFoundException from
            // ResolveScriptContentAsync and schema load failures, and prints the full exception
            // before returning 2.
            AnsiConsole.WriteException(ex);
            return 2;
        }
    }

    /// <summary>
    /// Returns null for null or whitespace input. A value ending in .sql (in any case) is treated
    /// as a path and read, or FileNotFoundException is thrown when the file is missing. Anything
    /// else is returned as literal SQL. For example, setup.sql is loaded from disk, while "SET
    /// search_path TO app;" passes through unchanged.
    /// </summary>
    private static async Task<string?> ResolveScriptContentAsync(string? input)
    {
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

        // Treat as direct script content
        return input;
    }

    /// <summary>
    /// Copies config values only into settings that are null or empty, so explicit command-line
    /// values win. List values are comma-joined to match the command-line format, e.g. an Ignore
    /// list of owner and comments becomes "owner,comments". Null or empty lists leave the setting
    /// untouched.
    /// </summary>
    private static void ApplyConfigDefaults(ScriptSettings settings, ConfigFile config)
    {
        if (config.Comparison != null)
        {
            if (string.IsNullOrEmpty(settings.Ignore) && config.Comparison.Ignore?.Count > 0)
            {
                settings.Ignore = string.Join(",", config.Comparison.Ignore);
            }
            if (string.IsNullOrEmpty(settings.ExcludeSchemas) && config.Comparison.ExcludeSchemas?.Count > 0)
            {
                settings.ExcludeSchemas = string.Join(",", config.Comparison.ExcludeSchemas);
            }
            if (string.IsNullOrEmpty(settings.ExcludePattern) && config.Comparison.ExcludePatterns?.Count > 0)
            {
                settings.ExcludePattern = string.Join(",", config.Comparison.ExcludePatterns);
            }
            if (string.IsNullOrEmpty(settings.IncludePattern) && config.Comparison.IncludePatterns?.Count > 0)
            {
                settings.IncludePattern = string.Join(",", config.Comparison.IncludePatterns);
            }
            if (string.IsNullOrEmpty(settings.OnlyTypes) && config.Comparison.Only?.Count > 0)
            {
                settings.OnlyTypes = string.Join(",", config.Comparison.Only);
            }
        }

        if (config.Script != null)
        {
            if (string.IsNullOrEmpty(settings.PreScript) && !string.IsNullOrEmpty(config.Script.PreScript))
            {
                settings.PreScript = config.Script.PreScript;
            }
            if (string.IsNullOrEmpty(settings.PostScript) && !string.IsNullOrEmpty(config.Script.PostScript))
            {
                settings.PostScript = config.Script.PostScript;
            }
        }
    }

    /// <summary>
    /// Filter strings pass through as given. OnlyTypes is split on commas, normalized and stored in
    /// a case-insensitive set, so "Tables,table" yields the single entry "table". Ignore words are
    /// trimmed and lowercased before matching, so " Owner" still sets IgnoreOwner; unrecognized
    /// words fall through the switch with no effect.
    /// </summary>
    private static ComparisonOptions BuildComparisonOptions(ScriptSettings settings)
    {
        var options = new ComparisonOptions
        {
            SchemaFilter = settings.Schema,
            ExcludeSchemas = settings.ExcludeSchemas,
            IncludePattern = settings.IncludePattern,
            ExcludePattern = settings.ExcludePattern
        };

        // Parse object types
        if (!string.IsNullOrEmpty(settings.OnlyTypes))
        {
            options.ObjectTypes = settings.OnlyTypes
                .Split(',')
                .Select(NormalizeObjectType)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        // Parse ignore options
        if (!string.IsNullOrEmpty(settings.Ignore))
        {
            foreach (var ignore in settings.Ignore.Split(',').Select(s => s.Trim().ToLowerInvariant()))
            {
                switch (ignore)
                {
                    case "owner":
                        options.IgnoreOwner = true;
                        break;
                    case "tablespace":
                        options.IgnoreTablespace = true;
                        break;
                    case "privileges":
                        options.IgnorePrivileges = true;
                        break;
                    case "comments":
                        options.IgnoreComments = true;
                        break;
                    case "whitespace":
                        options.IgnoreWhitespace = true;
                        break;
                    case "column-order":
                        options.IgnoreColumnOrder = true;
                        break;
                    case "case":
                        options.IgnoreCase = true;
                        break;
                    case "defaults":
                        options.IgnoreDefaults = true;
                        break;
                    case "statistics":
                        options.IgnoreStatistics = true;
                        break;
                    case "partitions":
                        options.IgnorePartitions = true;
                        break;
                }
            }
        }

        return options;
    }

    /// <summary>
    /// Trims, lowercases and strips underscores, then maps plural or alternate names to singular
    /// ones. For example, "Materialized_Views" becomes "materializedviews" and then
    /// "materializedview", and both "types" and "type" map to "compositetype". Names not listed,
    /// such as "table", are returned in their normalized form.
    /// </summary>
    private static string NormalizeObjectType(string input)
    {
        var normalized = input.Trim().ToLowerInvariant().Replace("_", "");
        return normalized switch
        {
            "tables" => "table",
            "views" => "view",
            "mviews" or "mview" or "materializedviews" => "materializedview",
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
            "policies" => "policy",
            _ => normalized
        };
    }
}
