/*
 * Declares the command-line inputs of the watch command: a required source, an optional target,
 * filters for schema, object types and ignored details, a polling interval, an output format and a
 * command to run on change. Spectre.Console.Cli binds the arguments by position and the options by
 * name.
 */
using System.ComponentModel;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

/// <summary>
/// Settings for the watch command.
/// </summary>
public class WatchSettings : CommandSettings
{
    [CommandArgument(0, "<source>")]
    [Description("Source database: postgres://... URI or @environment")]
    public required string Source { get; set; }

    /// <summary>
    /// Square brackets make this argument optional, and Target stays null when it is omitted.
    /// </summary>
    [CommandArgument(1, "[target]")]
    [Description("Target to compare against: database URI, @environment, .json snapshot, or .sql file (default: compare against initial snapshot)")]
    public string? Target { get; set; }

    [CommandOption("--on-change <COMMAND>")]
    [Description("Command to run when changes detected")]
    public string? OnChangeCommand { get; set; }

    [CommandOption("-s|--schema <SCHEMA>")]
    [Description("Compare only specific schema(s)")]
    public string? Schema { get; set; }

    [CommandOption("--only <TYPES>")]
    [Description("Compare only specific object types")]
    public string? OnlyTypes { get; set; }

    [CommandOption("--ignore <OPTIONS>")]
    [Description("Ignore: owner,tablespace,privileges,comments,whitespace")]
    public string? Ignore { get; set; }

    /// <summary>
    /// The attribute supplies the default shown in help, while the initializer supplies the actual
    /// value when the option is absent; the two must agree.
    /// </summary>
    [CommandOption("-i|--interval <SECONDS>")]
    [Description("Check interval in seconds")]
    [DefaultValue(30)]
    public int Interval { get; set; } = 30;

    [CommandOption("-f|--format <FORMAT>")]
    [Description("Output format when changes detected: human, json, quiet")]
    [DefaultValue("human")]
    public string Format { get; set; } = "human";
}
