/*
 * Holds the arguments and options for a command that compares two schema sources and writes a
 * report; Spectre.Console.Cli fills an instance by matching each property's attribute, positional
 * for arguments and by name for options.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Comparing;
using DatabaseObjects;
using Newtonsoft.Json;
using Npgsql;
using Snapshotting;
using Spectre.Console;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

[SuppressMessage("ReSharper", "CheckNamespace")]
public class ReportSettings : CommandSettings
{
    /// <summary>
    /// Position 0 makes this the first positional argument; the angle brackets mark it required on
    /// the command line, and the required modifier makes code that builds the settings directly set
    /// it too.
    /// </summary>
    [CommandArgument(0, "<source>")]
    [Description("Source: postgres://... URI, @environment, .json snapshot, or .sql file")]
    public required string Source { get; set; }

    [CommandArgument(1, "<target>")]
    [Description("Target: postgres://... URI, @environment, .json snapshot, or .sql file")]
    public required string Target { get; set; }

    /// <summary>
    /// The initializer and DefaultValue carry the same value, so a change to one should be matched
    /// in the other.
    /// </summary>
    [CommandOption("-o|--output <FILE>")]
    [Description("Output file path (default: report.html)")]
    [DefaultValue("report.html")]
    public string OutputFile { get; set; } = "report.html";

    [CommandOption("-f|--format <FORMAT>")]
    [Description("Report format: html, markdown, json")]
    [DefaultValue("html")]
    public string Format { get; set; } = "html";

    [CommandOption("--title <TITLE>")]
    [Description("Report title")]
    public string? Title { get; set; }

    /// <summary>
    /// Having no value placeholder makes this a switch, false unless given.
    /// </summary>
    [CommandOption("--include-script")]
    [Description("Include migration script in report")]
    public bool IncludeScript { get; set; }

    /// <summary>
    /// Kept as the raw comma-separated text; nothing here splits or checks it.
    /// </summary>
    [CommandOption("-s|--schema <SCHEMA>")]
    [Description("Compare only specific schema(s), comma-separated")]
    public string? Schema { get; set; }

    [CommandOption("--only <TYPES>")]
    [Description("Compare only specific object types")]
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

    [CommandOption("--ignore <OPTIONS>")]
    [Description("Ignore: owner,tablespace,privileges,comments")]
    public string? Ignore { get; set; }

    /// <summary>
    /// Defaults to true, set by both the initializer and DefaultValue.
    /// </summary>
    [CommandOption("--include-details")]
    [Description("Include detailed property differences")]
    [DefaultValue(true)]
    public bool IncludeDetails { get; set; } = true;

    [CommandOption("-q|--quiet")]
    [Description("Suppress progress output")]
    public bool Quiet { get; set; }

    [CommandOption("-c|--config <FILE>")]
    [Description("Path to config file")]
    public string? ConfigFile { get; set; }
}
