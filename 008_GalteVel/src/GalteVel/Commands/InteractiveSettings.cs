/*
 * Declares two required positional arguments, source at position 0 and target at position 1, which
 * Spectre.Console.Cli binds in that order. Both accept the same forms of input.
 */
using System.ComponentModel;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

public class InteractiveSettings : CommandSettings
{
    [CommandArgument(0, "<source>")]
    [Description("Source: postgres://... URI, @environment, .json snapshot, or .sql file")]
    public required string Source { get; set; }

    [CommandArgument(1, "<target>")]
    [Description("Target: postgres://... URI, @environment, .json snapshot, or .sql file")]
    public required string Target { get; set; }
}
