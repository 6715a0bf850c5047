/*
 * Holds the parsed command-line input for applying a migration script: two positional arguments,
 * the target and the script, plus options, all bound by Spectre.Console.Cli from the attributes on
 * each property. Nothing in this class validates or acts on the values. When an option is left
 * out, the property initializers supply the defaults for transaction mode, timeout and output
 * format, and these match the DefaultValue attributes shown in help.
 */
using System.ComponentModel;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

public class ApplySettings : CommandSettings
{
    [CommandArgument(0, "<target>")]
    [Description("Target database: postgres://... URI or @environment")]
    public required string Target { get; set; }

    [CommandArgument(1, "<script>")]
    [Description("Path to migration .sql file, or '-' for stdin")]
    public required string Script { get; set; }

    [CommandOption("--dry-run")]
    [Description("Parse and validate without executing")]
    public bool DryRun { get; set; }

    [CommandOption("--confirm")]
    [Description("Required flag to actually apply changes")]
    public bool Confirm { get; set; }

    [CommandOption("--confirm-file <PATH>")]
    [Description("Path to file that must exist (for CI safety)")]
    public string? ConfirmFile { get; set; }

    /// <summary>
    /// Nullable, so leaving the option out (null) is distinct from an explicit limit such as 0.
    /// </summary>
    [CommandOption("--max-statements <N>")]
    [Description("Abort if script has more statements")]
    public int? MaxStatements { get; set; }

    [CommandOption("--max-drops <N>")]
    [Description("Abort if script has too many DROP statements")]
    public int? MaxDrops { get; set; }

    [CommandOption("-q|--quiet")]
    [Description("Suppress progress output")]
    public bool Quiet { get; set; }

    [CommandOption("--single-transaction")]
    [Description("Run entire script in a transaction (default: true)")]
    [DefaultValue(true)]
    public bool SingleTransaction { get; set; } = true;

    /// <summary>
    /// The initializer and DefaultValue agree on 300 seconds, which is five minutes.
    /// </summary>
    [CommandOption("--timeout <SECONDS>")]
    [Description("Command timeout in seconds")]
    [DefaultValue(300)]
    public int Timeout { get; set; } = 300;

    [CommandOption("-f|--format <FORMAT>")]
    [Description("Output format: human, json")]
    [DefaultValue("human")]
    public string Format { get; set; } = "human";
}
