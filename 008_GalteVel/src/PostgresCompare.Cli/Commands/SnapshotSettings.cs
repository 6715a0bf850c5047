/*
 * Declares the command-line input for a JSON snapshot command: a required positional database
 * source plus optional output-file, pretty-print and quiet flags.
 */
using Newtonsoft.Json;
using GalteVel.Infrastructure;
using GalteVel.Services;
using Snapshotting;
using Spectre.Console;
using Spectre.Console.Cli;
using System.ComponentModel;

namespace GalteVel.Commands;

public class SnapshotSettings : CommandSettings
{
    [CommandArgument(0, "<source>")]
    [Description("Database: postgres://... URI or @profile")]
    public required string Source { get; set; }

    [CommandOption("-o|--output <FILE>")]
    [Description("Output file path (default: stdout)")]
    public string? OutputFile { get; set; }

    [CommandOption("--pretty")]
    [Description("Pretty-print JSON output")]
    public bool Pretty { get; set; }

    [CommandOption("-q|--quiet")]
    [Description("Suppress progress output")]
    public bool Quiet { get; set; }
}
