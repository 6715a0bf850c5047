/*
 * Defines the license command and its two options. An --activate key is used directly, and -i
 * prompts for a key. With neither option, the command shows the license status and offers
 * activation only when the license is invalid and the console is interactive. Activation first
 * checks the key's signature locally, then saves it to the license file and asks LicenceService
 * for the activation state. If the license is not active, the file is deleted. Exit code 1 means
 * activation failed; every other path returns 0.
 */
using System.ComponentModel;
using Utils;
using GalteVel.Infrastructure;
using Spectre.Console;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

/// <summary>
/// Settings for the license command.
/// </summary>
public class LicenseSettings : CommandSettings
{
    [CommandOption("-a|--activate <KEY>")]
    [Description("Activate with a license key")]
    public string? ActivateKey { get; set; }

    [CommandOption("-i|--interactive")]
    [Description("Interactively prompt for license key")]
    public bool Interactive { get; set; }
}

/// <summary>
/// Manages license activation for the CLI.
/// </summary>
public class LicenseCommand : Command<LicenseSettings>
{
    /// <summary>
    /// A non-blank --activate key takes precedence over --interactive when both are given.
    /// </summary>
    public override int Execute(CommandContext context, LicenseSettings settings)
    {
        // If activating with a key directly
        if (!string.IsNullOrWhiteSpace(settings.ActivateKey))
        {
            return ActivateLicense(settings.ActivateKey);
        }

        // If interactive mode
        if (settings.Interactive)
        {
            return InteractiveActivation();
        }

        // Check if license checker reports invalid
        var checker = new LicenseChecker();
        checker.ShowLicenseStatus();
        if (!checker.IsLicenseValid)
        {
            checker.ShowLicenseError();
            AnsiConsole.WriteLine();
            // The prompt is offered only on an interactive console; on a non-interactive one an
            // invalid license still ends with exit code 0.
            if (AnsiConsole.Profile.Capabilities.Interactive &&
                AnsiConsole.Confirm("Would you like to activate a license key?", false))
            {
                return InteractiveActivation();
            }
        }

        return 0;
    }

    private int InteractiveActivation()
    {
        AnsiConsole.WriteLine();
        AnsiConsole.MarkupLine("[blue]License Activation[/]");
        AnsiConsole.WriteLine();
        AnsiConsole.MarkupLine("[dim]Enter your license key (or press Enter to cancel):[/]");

        // Secret masks the typed characters, and AllowEmpty lets a bare Enter submit an empty
        // string, which is treated as cancel.
        var licenseKey = AnsiConsole.Prompt(
            new TextPrompt<string>("[green]License key:[/]")
                .Secret()
                .AllowEmpty());

        if (string.IsNullOrWhiteSpace(licenseKey))
        {
            AnsiConsole.MarkupLine("[yellow]Activation cancelled.[/]");
            return 0;
        }

        // The prompted key is trimmed here; a key passed through --activate reaches
        // ActivateLicense untrimmed.
        return ActivateLicense(licenseKey.Trim());
    }

    private int ActivateLicense(string licenseKey)
    {
        AnsiConsole.WriteLine();
        
        // Start returns whatever the lambda returns, so the exit code comes from inside the
        // spinner callback.
        return AnsiConsole.Status()
            .Spinner(Spinner.Known.Dots)
            .Start("Validating license key...", ctx =>
            {
                try
                {
                    var sigClient = new LicensingClient("https://licensing.example/api/");
                    
                    // First verify the signature is valid locally
                    ctx.Status("Verifying license signature...");
                    // The signature is checked before anything is written, so a key that fails it
                    // leaves any existing license file untouched.
                    if (!sigClient.VerifySignature(licenseKey))
                    {
                        AnsiConsole.MarkupLine("[red]Error:[/] Invalid license key signature.");
                        AnsiConsole.MarkupLine("[dim]Please check that you've entered the complete license key.[/]");
                        return 1;
                    }

                    // Save the license key
                    var licensePath = GetLicenseFileLocation();
                    var directory = Path.GetDirectoryName(licensePath);
                    // GetDirectoryName can yield null or empty for a path without a directory, and
                    // the guard skips creation in that case.
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    ctx.Status("Saving license...");
                    // LicenceService is built with this path, so the key is saved before the
                    // activation check; any earlier key at the same path is overwritten.
                    File.WriteAllText(licensePath, licenseKey);

                    // Now verify the license is active with the server
                    ctx.Status("Verifying activation...");
                    var service = new LicenceService(sigClient, licensePath);
                    var info = service.GetLicenceInfo();

                    if (info.LicenceActive)
                    {
                        AnsiConsole.MarkupLine("[green]✓ License activated successfully![/]");
                        AnsiConsole.WriteLine();
                        
                        var table = new Table()
                            .Border(TableBorder.Rounded)
                            .AddColumn("Property")
                            .AddColumn("Value")
                            .HideHeaders();

                        // Falls back to "subscription" when the service reports no license type.
                        table.AddRow("[dim]License Type[/]", info.LicenceType ?? "subscription");
                        table.AddRow("[dim]Status[/]", $"[green]{info.Status}[/]");
                        
                        if (!string.IsNullOrEmpty(info.UserEmail))
                        {
                            table.AddRow("[dim]Email[/]", info.UserEmail);
                        }
                        
                        table.AddRow("[dim]Saved to[/]", licensePath);

                        AnsiConsole.Write(table);
                        
                        return 0;
                    }
                    else
                    {
                        AnsiConsole.MarkupLine("[red]Error:[/] " + info.Status);
                        AnsiConsole.MarkupLine("[dim]The license key may be invalid or not authorized for this machine.[/]");
                        AnsiConsole.MarkupLine($"[dim]Machine ID: {info.MachineId}[/]");
                        
                        // Clean up the invalid license file
                        if (File.Exists(licensePath))
                        {
                            // The earlier key was already overwritten above, so a failed
                            // activation leaves no license file at this path.
                            File.Delete(licensePath);
                        }
                        
                        return 1;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the steps above, including file I/O, ends with exit code 1
                    // and shows only its message.
                    AnsiConsole.MarkupLine($"[red]Error:[/] Failed to activate license.");
                    AnsiConsole.MarkupLine($"[dim]{ex.Message}[/]");
                    return 1;
                }
            });
    }

    /// <summary>
    /// The environment variable, when set, replaces the default folder under ApplicationData; in
    /// both cases the file is named licence.dat.
    /// </summary>
    private static string GetLicenseFileLocation()
    {
        var dataFolder = Environment.GetEnvironmentVariable("PGCOMPARE_DATA_FOLDER")
                        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrivoTro");
        return Path.Combine(dataFolder, "licence.dat");
    }
}
