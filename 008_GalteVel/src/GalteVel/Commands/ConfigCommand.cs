/*
 * Provides two commands for the config file. Init writes the example text from
 * ConfigFileLoader.GenerateExample to a path and refuses to overwrite unless --force is given.
 * Show loads the file through ConfigFileLoader and renders each present section as rows of a
 * two-column table inside a panel. Both return 0 on success and 1 on error.
 */
using System.ComponentModel;
using GalteVel.Infrastructure;
using Spectre.Console;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

public class ConfigInitSettings : CommandSettings
{
    [CommandOption("-f|--force")]
    [Description("Overwrite existing config file")]
    public bool Force { get; set; }

    /// <summary>
    /// The default is declared both in the attribute and in the initializer, so OutputFile is
    /// "pgc.yaml" even if the binder never sets it.
    /// </summary>
    [CommandOption("-o|--output <FILE>")]
    [Description("Output file path (default: pgc.yaml)")]
    [DefaultValue("pgc.yaml")]
    public string OutputFile { get; set; } = "pgc.yaml";
}

public class ConfigInitCommand : Command<ConfigInitSettings>
{
    public override int Execute(CommandContext context, ConfigInitSettings settings)
    {
        // Without --force an existing file is left untouched and the exit code is 1; with it,
        // File.WriteAllText replaces the whole file.
        if (File.Exists(settings.OutputFile) && !settings.Force)
        {
            AnsiConsole.MarkupLine($"[red]Error:[/] {settings.OutputFile} already exists. Use --force to overwrite.");
            return 1;
        }

        // The written content is the generated example, not the currently loaded configuration.
        var content = ConfigFileLoader.GenerateExample();
        File.WriteAllText(settings.OutputFile, content);

        AnsiConsole.MarkupLine($"[green]✓[/] Created {settings.OutputFile}");
        AnsiConsole.MarkupLine("[dim]Edit this file to configure your environments and comparison options.[/]");

        return 0;
    }
}

public class ConfigShowSettings : CommandSettings
{
    [CommandOption("-c|--config <FILE>")]
    [Description("Path to config file")]
    public string? ConfigFile { get; set; }
}

public class ConfigShowCommand : Command<ConfigShowSettings>
{
    public override int Execute(CommandContext context, ConfigShowSettings settings)
    {
        try
        {
            var config = ConfigFileLoader.Load(settings.ConfigFile);

            // A missing config file is reported as information with exit 0, not as an error.
            // Exceptions from loading or rendering go to the catch block and return 1.
            if (config is null)
            {
                AnsiConsole.MarkupLine("[yellow]No config file found.[/]");
                AnsiConsole.MarkupLine("[dim]Run 'pgc config init' to create one.[/]");
                return 0;
            }

            var table = new Table()
                .Border(TableBorder.Rounded)
                .AddColumn("Setting")
                .AddColumn("Value");

            // Connection
            if (config.Connection?.Default is not null)
            {
                // The connection section has no header row; other sections add a bold header and
                // indented child rows.
                table.AddRow("Default Connection", config.Connection.Default);
            }

            // Environments
            if (config.Environments is not null)
            {
                table.AddRow("[bold]Environments[/]", "");
                foreach (var (name, env) in config.Environments)
                {
                    // A missing URI shows "(not set)", and read-only environments get a dim
                    // suffix.
                    var uri = env.Uri ?? "(not set)";
                    var readonly_ = env.Readonly ? " [dim](readonly)[/]" : "";
                    table.AddRow($"  @{name}", $"{uri}{readonly_}");
                }
            }

            // Comparison
            if (config.Comparison is not null)
            {
                table.AddRow("[bold]Comparison[/]", "");
                // List settings appear only when non-null and non-empty, joined with ", ".
                if (config.Comparison.Ignore?.Count > 0)
                    table.AddRow("  Ignore", string.Join(", ", config.Comparison.Ignore));
                if (config.Comparison.ExcludeSchemas?.Count > 0)
                    table.AddRow("  Exclude Schemas", string.Join(", ", config.Comparison.ExcludeSchemas));
                if (config.Comparison.ExcludePatterns?.Count > 0)
                    table.AddRow("  Exclude Patterns", string.Join(", ", config.Comparison.ExcludePatterns));
                if (config.Comparison.Only?.Count > 0)
                    table.AddRow("  Only", string.Join(", ", config.Comparison.Only));
            }

            // Output
            if (config.Output is not null)
            {
                table.AddRow("[bold]Output[/]", "");
                if (config.Output.Format is not null)
                    table.AddRow("  Format", config.Output.Format);
                if (config.Output.Color is not null)
                    table.AddRow("  Color", config.Output.Color);
            }

            // Script
            if (config.Script is not null)
            {
                table.AddRow("[bold]Script[/]", "");
                // The two booleans are always shown once the section exists, while the script
                // strings appear only when non-null.
                table.AddRow("  Wrap Transaction", config.Script.WrapTransaction ? "yes" : "no");
                table.AddRow("  Dry Run Checks", config.Script.DryRunChecks ? "yes" : "no");
                if (config.Script.PreScript is not null)
                    table.AddRow("  Pre-Script", config.Script.PreScript);
                if (config.Script.PostScript is not null)
                    table.AddRow("  Post-Script", config.Script.PostScript);
            }

            AnsiConsole.Write(new Panel(table)
                .Header("[bold]Configuration[/]")
                .Border(BoxBorder.Rounded));

            return 0;
        }
        catch (Exception ex)
        {
            AnsiConsole.MarkupLine($"[red]Error:[/] {Markup.Escape(ex.Message)}");
            return 1;
        }
    }
}
