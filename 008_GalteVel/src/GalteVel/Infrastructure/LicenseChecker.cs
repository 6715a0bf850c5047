/*
 * Loads licence information once, in the constructor, through LicenceService and LicensingClient
 * from the Utils namespace. It exposes whether the licence is active and offers two console views
 * of it. The constructor first picks a licence file path by searching the executable's folder,
 * then the working directory, then a data folder. It then asks the service for the licence info
 * while console output is silenced. Any failure in that step is replaced by an inactive
 * placeholder, so IsLicenseValid reports false instead of the constructor throwing.
 * ShowLicenseStatus and ShowLicenseError only read the stored info and write Spectre.Console
 * markup.
 */
using Spectre.Console;
using Utils;

namespace GalteVel.Infrastructure;

/// <summary>
/// Handles license validation for the CLI. Shows license status on startup.
/// </summary>
public class LicenseChecker
{
    private readonly LicenceService _licenceService;
    private readonly LicenceInfo _licenceInfo;
    private readonly string _licenseFileLocation;

    public LicenseChecker()
    {
        try
        {
            // Suppress all console output from license initialization
            var originalOut = Console.Out;
            var originalErr = Console.Error;
            // Both writers are swapped for TextWriter.Null while the licence library runs and are
            // restored in the finally below, even if it throws. The catch further down therefore
            // runs with the console already restored.
            Console.SetOut(TextWriter.Null);
            Console.SetError(TextWriter.Null);
            try
            {
                // Determine license file location - check app directory first
                _licenseFileLocation = FindLicenseFile();
                
                var licensingClient = new LicensingClient("https://licensing.vendor.example/api/");
                _licenceService = new LicenceService(licensingClient, _licenseFileLocation);
                _licenceInfo = _licenceService.GetLicenceInfo();
            }
            finally
            {
                Console.SetOut(originalOut);
                Console.SetError(originalErr);
            }
        }
        catch (Exception)
        {
            // If license check fails catastrophically, create a minimal info object
            _licenceInfo = new LicenceInfo
            {
                Status = "License check failed - please try again",
                LicenceActive = false,
                MachineId = "Unknown"
            };
            // In this fallback path _licenceService is never assigned, so the LicenceService
            // property returns null after a failed check.
            _licenseFileLocation = GetDefaultLicenseLocation();
        }
    }

    /// <summary>
    /// Find license file - checks app directory first, then working directory, then data folder
    /// </summary>
    private static string FindLicenseFile()
    {
        // Check same directory as executable first
        var appDir = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName) ?? "";
        // Each folder is checked for 'licence.dat' before 'license.dat'. If MainModule is
        // unavailable, appDir is empty and these become bare relative names, resolved against the
        // working directory.
        var appDirLicense = Path.Combine(appDir, "licence.dat");
        var appDirLicenseAlt = Path.Combine(appDir, "license.dat");
        
        if (File.Exists(appDirLicense)) return appDirLicense;
        if (File.Exists(appDirLicenseAlt)) return appDirLicenseAlt;
        
        // Check current working directory
        var cwdLicense = Path.Combine(Directory.GetCurrentDirectory(), "licence.dat");
        var cwdLicenseAlt = Path.Combine(Directory.GetCurrentDirectory(), "license.dat");
        
        if (File.Exists(cwdLicense)) return cwdLicense;
        if (File.Exists(cwdLicenseAlt)) return cwdLicenseAlt;
        
        // Check data folder (standard location)
        var dataPath = Environment.GetEnvironmentVariable("PGCOMPARE_DATA_FOLDER") 
                       ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrivoTro");
        
        // When PGCOMPARE_DATA_FOLDER is set, it replaces the application-data folder, both here
        // and in GetDefaultLicenseLocation.
        var dataLicense = Path.Combine(dataPath, "licence.dat");
        var dataLicenseAlt = Path.Combine(dataPath, "license.dat");
        
        if (File.Exists(dataLicense)) return dataLicense;
        if (File.Exists(dataLicenseAlt)) return dataLicenseAlt;
        
        // Default to data folder for new license creation
        return GetDefaultLicenseLocation();
    }

    private static string GetDefaultLicenseLocation()
    {
        var dataPath = Environment.GetEnvironmentVariable("PGCOMPARE_DATA_FOLDER") 
                       ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrivoTro");
        // This always uses the 'licence.dat' spelling, which is where a new file goes when no
        // candidate exists.
        return Path.Combine(dataPath, "licence.dat");
    }

    /// <summary>
    /// False both for an inactive licence and for the placeholder built when loading failed.
    /// </summary>
    public bool IsLicenseValid => _licenceInfo.LicenceActive;
    
    /// <summary>
    /// Get the LicenceService for upgrade/management operations
    /// </summary>
    public LicenceService LicenceService => _licenceService;

    public void ShowLicenseStatus()
    {
        var table = new Table()
            .Border(TableBorder.Rounded)
            .AddColumn("Property")
            .AddColumn("Value")
            .HideHeaders();

        table.AddRow("[dim]Machine ID[/]", _licenceInfo.MachineId ?? "Unknown");
        table.AddRow("[dim]License Type[/]", _licenceInfo.LicenceType ?? "Unknown");
        
        // Only 'trial' licences show days remaining. Other types show a key only when a JWT is
        // present, and otherwise show just the machine ID and type.
        if (_licenceInfo.LicenceType == "trial")
        {
            // More than 7 days is green, 4 to 7 is yellow, and 3 or fewer is red; for example, 5
            // days shows yellow.
            var daysColor = _licenceInfo.LicenceDaysRemaining > 7 ? "green" : 
                           _licenceInfo.LicenceDaysRemaining > 3 ? "yellow" : "red";
            table.AddRow("[dim]Status[/]", _licenceInfo.LicenceActive ? "[green]Active[/]" : "[red]Expired[/]");
            table.AddRow("[dim]Days Remaining[/]", $"[{daysColor}]{_licenceInfo.LicenceDaysRemaining}[/]");
        }
        else if (!string.IsNullOrEmpty(_licenceInfo.LicenceJwt))
        {
            // Only the first 25 characters are shown, followed by '...'. Keys of 25 characters or
            // fewer are shown whole.
            var maskedKey = _licenceInfo.LicenceJwt.Length > 25 
                ? _licenceInfo.LicenceJwt[..25] + "..." 
                : _licenceInfo.LicenceJwt;
            table.AddRow("[dim]License Key[/]", maskedKey);
            table.AddRow("[dim]Status[/]", $"[green]{_licenceInfo.Status}[/]");
        }

        AnsiConsole.Write(new Panel(table)
            .Header("[blue]License Info[/]")
            .Border(BoxBorder.Rounded));
    }

    public void ShowLicenseError()
    {
        // Status holds the placeholder message when loading failed, so this also reports a check
        // that failed outright.
        AnsiConsole.MarkupLine($"[red]License Error:[/] {_licenceInfo.Status}");
        AnsiConsole.WriteLine();
        AnsiConsole.MarkupLine("[dim]To activate a license, visit: https://www.vendor.example[/]");
        AnsiConsole.MarkupLine($"[dim]Machine ID: {_licenceInfo.MachineId}[/]");
    }
}
