/*
 * Declares the diff command's positional source and target and its options, which
 * Spectre.Console.Cli binds from the attributes. String options carry raw comma-separated text
 * that DiffCommand splits and normalizes, and config values may be written into them when they are
 * empty. Boolean switches default to false, and Format defaults to "human", which
 * ApplyConfigDefaults treats as not set.
 */
using System.ComponentModel;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

public class DiffSettings : CommandSettings
{
    /// <summary>
    /// Source and target are required and bound by position 0 and 1.
    /// </summary>
    [CommandArgument(0, "<source>")]
    [Description("Source: postgres://... URI, @profile, .json snapshot, or .sql file")]
    public required string Source { get; set; }

    [CommandArgument(1, "<target>")]
    [Description("Target: postgres://... URI, @profile, .json snapshot, or .sql file")]
    public required string Target { get; set; }

    [CommandOption("-o|--output <FILE>")]
    [Description("Write output to file instead of stdout")]
    public string? OutputFile { get; set; }

    [CommandOption("-s|--schema <SCHEMA>")]
    [Description("Compare only specific schema(s), comma-separated")]
    public string? Schema { get; set; }

    [CommandOption("--exclude-schema <PATTERN>")]
    [Description("Exclude schemas matching pattern (supports wildcards)")]
    public string? ExcludeSchemas { get; set; }

    /// <summary>
    /// Values go through NormalizeObjectType, so plural or underscored names such as
    /// "foreign_tables" are accepted.
    /// </summary>
    [CommandOption("--only <TYPES>")]
    [Description("Compare only specific object types: tables,views,functions,...")]
    public string? OnlyTypes { get; set; }

    [CommandOption("--exclude <TYPES>")]
    [Description("Exclude specific object types")]
    public string? ExcludeTypes { get; set; }

    [CommandOption("--include <PATTERN>")]
    [Description("Include only objects matching pattern")]
    public string? IncludePattern { get; set; }

    [CommandOption("--exclude-pattern <PATTERN>")]
    [Description("Exclude objects matching pattern")]
    public string? ExcludePattern { get; set; }

    [CommandOption("--ignore <OPTIONS>")]
    [Description("Ignore: owner,tablespace,privileges,comments,whitespace,column-order,case,defaults,statistics,partitions")]
    public string? Ignore { get; set; }

    /// <summary>
    /// Clears all six default ignore flags in BuildComparisonOptions: owner, tablespace,
    /// privileges, column order, whitespace and comments.
    /// </summary>
    [CommandOption("--no-ignore-defaults")]
    [Description("Don't ignore owner, tablespace, privileges by default")]
    public bool NoIgnoreDefaults { get; set; }

    /// <summary>
    /// When choosing the format, --sql takes precedence over --quiet, and both over --format.
    /// </summary>
    [CommandOption("--sql")]
    [Description("Output migration SQL (shorthand for --format sql)")]
    public bool Sql { get; set; }

    /// <summary>
    /// A value ending in .sql is read as a file that must exist; anything else is used as inline
    /// SQL.
    /// </summary>
    [CommandOption("--pre-script <SCRIPT_OR_FILE>")]
    [Description("SQL script to run before migration (or path to .sql file)")]
    public string? PreScript { get; set; }

    [CommandOption("--post-script <SCRIPT_OR_FILE>")]
    [Description("SQL script to run after migration (or path to .sql file)")]
    public string? PostScript { get; set; }

    [CommandOption("-q|--quiet")]
    [Description("Minimal output, rely on exit code")]
    public bool Quiet { get; set; }

    [CommandOption("--no-progress")]
    [Description("Disable progress indicators")]
    public bool NoProgress { get; set; }

    [CommandOption("-c|--config <FILE>")]
    [Description("Path to config file (default: pgc.yaml)")]
    public string? ConfigFile { get; set; }

    [CommandOption("--wrap-transaction")]
    [Description("Wrap SQL output in BEGIN/COMMIT transaction")]
    public bool WrapTransaction { get; set; }

    /// <summary>
    /// Left at "human", this can be replaced by the config file's output format.
    /// </summary>
    [CommandOption("-f|--format <FORMAT>")]
    [Description("Output format: human, json, sql, markdown, github, quiet")]
    [DefaultValue("human")]
    public string Format { get; set; } = "human";
}
