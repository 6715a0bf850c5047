/*
 * Starts the pgc command-line app. Main first decides from the raw arguments whether a licence is
 * needed. It stops with exit code 2 when one is needed and invalid, and otherwise hands the
 * arguments to a Spectre.Console.Cli CommandApp. CreateApp builds that app, and Configure
 * registers its name, its version, the top-level commands and the config, docs, env and mcp
 * branches. Each command is then reached by its registered name, as in pgc diff or pgc env add.
 */
using GalteVel.Commands;
using GalteVel.Infrastructure;
using Spectre.Console.Cli;

namespace GalteVel;

/// <summary>
/// The start of pgc: the licence check first, then the command app.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        // The check runs before the app parses anything, so a missing licence ends the run before
        // any command's settings are read.
        if (RequiresLicence(args))
        {
            var licenseChecker = new LicenseChecker();
            if (!licenseChecker.IsLicenseValid)
            {
                licenseChecker.ShowLicenseError();
                // Exit code 2 is the same code the diff command's description gives for an error.
                return 2;
            }
        }

        // Run parses the arguments, runs the chosen command and returns its exit code, which Main
        // passes back to the process.
        return CreateApp().Run(args);
    }

    /// <summary>
    /// Every command but license (and help and version) needs a valid licence.
    /// </summary>
    private static bool RequiresLicence(string[] args)
    {
        // With no arguments the app is left to show its default output, so no licence is needed. A
        // help flag anywhere, as in pgc diff --help, also skips the check.
        if (args.Length == 0)
            return false;
        if (args.Any(a => a is "-h" or "--help" or "-?"))
            return false;
        // Only the first argument names the command, and it is compared without regard to case.
        // pgc LICENSE and pgc --version need no licence, while pgc diff a b and pgc config show
        // do, since branch commands are not exempt.
        return args[0].ToLowerInvariant() is not ("license" or "licence" or "-v" or "--version" or "help");
    }

    /// <summary>
    /// The command app with every command registered, as the start runs it after the licence check.
    /// </summary>
    public static CommandApp CreateApp()
    {
        var app = new CommandApp();
        app.Configure(Configure);
        return app;
    }

    public static void Configure(IConfigurator config)
    {
        config.SetApplicationName("pgc");
        config.SetApplicationVersion(typeof(Program).Assembly.GetName().Version?.ToString(3) ?? "unknown");

        // WithAlias makes compare run the same command as diff; licence does the same for license
        // below.
        config.AddCommand<DiffCommand>("diff").WithAlias("compare")
            .WithDescription("Compare two database schemas (exit 0 identical, 1 different, 2 error)");
        config.AddCommand<ScriptCommand>("script")
            .WithDescription("Generate a migration script from source to target");
        config.AddCommand<ApplyCommand>("apply")
            .WithDescription("Apply a migration script to a database (--dry-run, --confirm)");
        config.AddCommand<SnapshotCommand>("snapshot")
            .WithDescription("Save a snapshot (.json) of a database's schema");
        config.AddCommand<ScriptsFolderCommand>("scripts-folder")
            .WithDescription("Write a database's schema as a folder of .sql scripts");
        config.AddCommand<ReportCommand>("report")
            .WithDescription("Write a comparison report (html, markdown, json)");
        config.AddCommand<ValidateCommand>("validate")
            .WithDescription("Validate a .sql file, a pgc.yaml config, a snapshot or a connection");
        config.AddCommand<HealthCommand>("health")
            .WithDescription("Check the health of a database, or of all environments");
        config.AddCommand<WatchCommand>("watch")
            .WithDescription("Watch a database for schema changes");
        config.AddCommand<InteractiveCommand>("interactive")
            .WithDescription("Browse the differences interactively");
        config.AddCommand<LicenseCommand>("license").WithAlias("licence")
            .WithDescription("Show the licence status or activate a licence key");

        // A branch groups subcommands under one word, so init is reached only as pgc config init.
        config.AddBranch("config", branch =>
        {
            branch.SetDescription("Manage the pgc.yaml config file");
            branch.AddCommand<ConfigInitCommand>("init").WithDescription("Create a pgc.yaml in the current directory");
            branch.AddCommand<ConfigShowCommand>("show").WithDescription("Show the config in effect");
        });

        config.AddBranch("docs", branch =>
        {
            branch.SetDescription("Documentation");
            branch.AddCommand<DocsGenerateCommand>("generate").WithDescription("Generate markdown or html documentation of a schema");
        });

        config.AddBranch("env", branch =>
        {
            branch.SetDescription("Manage named connection environments (~/.pgc/environments.json)");
            branch.AddCommand<EnvListCommand>("list").WithDescription("List environments");
            branch.AddCommand<EnvAddCommand>("add").WithDescription("Add an environment: pgc env add <name> --uri postgres://...");
            branch.AddCommand<EnvRemoveCommand>("remove").WithDescription("Remove an environment");
        });

        config.AddBranch("mcp", branch =>
        {
            branch.SetDescription("MCP (Model Context Protocol) server for AI agents");
            branch.AddCommand<McpServeCommand>("serve").WithDescription("Run the MCP server over stdio (--read-only, --allowed-envs a,b)");
        });
    }
}
