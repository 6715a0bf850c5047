/*
 * Settings for listing environments: --json switches the output to JSON.
 */
using System.ComponentModel;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

public class EnvListSettings : CommandSettings
{
    [CommandOption("--json")]
    [Description("Output as JSON")]
    public bool Json { get; set; }
}
