using System.ComponentModel;
using GalteVel.Infrastructure;
using Spectre.Console;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

public class EnvAddSettings : CommandSettings
{
    [CommandArgument(0, "<name>")]
    [Description("Environment name (e.g. prod, staging, dev)")]
    public required string Name { get; set; }

    [CommandOption("--uri <URI>")]
    [Description("PostgreSQL connection URI: postgres://user:pass@host:port/db")]
    public string? Uri { get; set; }

    [CommandOption("--readonly")]
    [Description("Mark the environment as read-only (apply refuses to change it)")]
    public bool ReadOnly { get; set; }

    [CommandOption("--description <TEXT>")]
    [Description("Optional description")]
    public string? Description { get; set; }

    public override ValidationResult Validate()
    {
        if (string.IsNullOrWhiteSpace(Uri))
            return ValidationResult.Error("--uri is required, e.g. pgc env add <name> --uri postgres://...");

        return ValidationResult.Success();
    }
}

public class EnvAddCommand : Command<EnvAddSettings>
{
    public override int Execute(CommandContext context, EnvAddSettings settings)
    {
        try
        {
            var envManager = new EnvironmentManager(null);

            var replaced = envManager.GetEnvironment(settings.Name) != null;

            envManager.AddEnvironment(new ConnectionEnvironment
            {
                Name = settings.Name,
                Uri = settings.Uri!,
                ReadOnly = settings.ReadOnly,
                Description = settings.Description
            });

            AnsiConsole.MarkupLine($"[green]✓[/] Environment [blue]@{Markup.Escape(settings.Name)}[/] {(replaced ? "updated" : "added")}");
            return 0;
        }
        catch (Exception ex)
        {
            AnsiConsole.WriteException(ex);
            return 2;
        }
    }
}
