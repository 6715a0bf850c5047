/*
 * Removes a named environment after confirming that it exists and, unless --force is given, asking
 * the user. Exits 0 when removed; 1 when the name is unknown, the prompt is declined, or
 * RemoveEnvironment returns false; 2 on an exception.
 */
using System.ComponentModel;
using GalteVel.Infrastructure;
using Spectre.Console;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

public class EnvRemoveSettings : CommandSettings
{
    [CommandArgument(0, "<name>")]
    [Description("Environment name to remove")]
    public required string Name { get; set; }

    [CommandOption("-f|--force")]
    [Description("Don't ask for confirmation")]
    public bool Force { get; set; }
}

public class EnvRemoveCommand : Command<EnvRemoveSettings>
{
    public override int Execute(CommandContext context, EnvRemoveSettings settings)
    {
        try
        {
            var envManager = new EnvironmentManager(null);

            // The lookup happens before the prompt, so the user is never asked to confirm an
            // unknown name.
            var existing = envManager.GetEnvironment(settings.Name);
            if (existing == null)
            {
                AnsiConsole.MarkupLine($"[red]Error:[/] Environment '{Markup.Escape(settings.Name)}' not found");
                return 1;
            }

            if (!settings.Force)
            {
                // The default answer is false, so just pressing Enter declines. Declining returns
                // 1, the same code as a failed removal.
                if (!AnsiConsole.Confirm($"Remove environment '{Markup.Escape(settings.Name)}'?", false))
                {
                    return 1;
                }
            }

            // The bool from RemoveEnvironment alone decides success; false falls through to the
            // generic error below.
            if (envManager.RemoveEnvironment(settings.Name))
            {
                AnsiConsole.MarkupLine($"[green]✓[/] Environment [blue]@{Markup.Escape(settings.Name)}[/] removed");
                return 0;
            }

            AnsiConsole.MarkupLine("[red]Error:[/] Failed to remove environment");
            return 1;
        }
        catch (Exception ex)
        {
            AnsiConsole.WriteException(ex);
            return 2;
        }
    }
}
