/*
 * Implements a command that turns one schema source into a folder of .sql scripts. ExecuteAsync
 * parses the source with a fresh EnvironmentManager, since no config file is read here, and
 * accepts only a live database or a .json snapshot. It loads the catalog through SchemaLoader,
 * builds ScriptsFolderOptions from the settings and hands both to ScriptsFolderCreator along with
 * the output directory. Every failure path prints an error and returns 2. Success returns 0 and,
 * in quiet mode, prints only the directory's full path.
 */
using GalteVel.Infrastructure;
using GalteVel.Services;
using ScriptPlanning;
using Spectre.Console;
using Spectre.Console.Cli;
using System.ComponentModel;

namespace GalteVel.Commands;

/// <summary>
/// Settings for the scripts-folder command.
/// </summary>
public class ScriptsFolderSettings : CommandSettings
{
    [CommandArgument(0, "<source>")]
    [Description("Source: postgres://... URI, environment name, or .json snapshot")]
    public required string Source { get; set; }

    [CommandOption("-o|--output <DIR>")]
    [Description("Output directory for the scripts folder (required)")]
    public required string OutputDirectory { get; set; }

    [CommandOption("-s|--schema <SCHEMA>")]
    [Description("Only script specific schema(s), comma-separated")]
    public string? Schema { get; set; }

    /// <summary>
    /// BuildFolderOptions recognizes only owner, tablespace, privileges and partitions; other words
    /// are skipped without error.
    /// </summary>
    [CommandOption("--ignore <OPTIONS>")]
    [Description("Ignore when scripting: owner,tablespace,privileges,partitions")]
    public string? Ignore { get; set; }

    [CommandOption("--order-columns-by-name")]
    [Description("Order table columns alphabetically instead of by ordinal position")]
    public bool OrderColumnsByName { get; set; }

    [CommandOption("-q|--quiet")]
    [Description("Suppress progress output")]
    public bool Quiet { get; set; }
}

/// <summary>
/// Command to create a scripts folder from a live source or snapshot.
/// </summary>
public class ScriptsFolderCommand : AsyncCommand<ScriptsFolderSettings>
{
    public override async Task<int> ExecuteAsync(CommandContext context, ScriptsFolderSettings settings)
    {
        try
        {
            var environmentManager = new EnvironmentManager();

            DataSource sourceData;
            try
            {
                sourceData = DataSource.Parse(settings.Source, environmentManager);
            }
            catch (Exception ex)
            {
                AnsiConsole.MarkupLine($"[red]Error:[/] {Markup.Escape(ex.Message)}");
                return 2;
            }

            // Any DataSource kind other than DatabaseSource or SnapshotFileSource is refused here,
            // before any loading happens.
            if (!IsSupportedSource(sourceData))
            {
                AnsiConsole.MarkupLine("[red]Error:[/] scripts-folder requires a live database connection or a .json snapshot as the source");
                return 2;
            }

            var schemaLoader = new SchemaLoader();

            // Load the catalog from the source.
            LoadedSchema schema;
            if (settings.Quiet)
            {
                schema = await schemaLoader.LoadAsync(sourceData);
            }
            else
            {
                schema = await AnsiConsole.Status()
                    .Spinner(Spinner.Known.Dots)
                    .StartAsync($"Reading schema from {sourceData.DisplayName}...", async ctx =>
                    {
                        // Progress<string> forwards each loader message to the spinner text.
                        var progress = new Progress<string>(msg => ctx.Status(msg));
                        return await schemaLoader.LoadAsync(sourceData, progress: progress);
                    });
            }

            // The creator needs a catalog, so a loaded schema without one stops the command with
            // exit code 2.
            if (schema.Catalog == null)
            {
                AnsiConsole.MarkupLine("[red]Error:[/] could not read a catalog from the source");
                return 2;
            }

            var folderOptions = BuildFolderOptions(settings);

            var outputDirectory = new DirectoryInfo(settings.OutputDirectory);
            // The directory is created only after the catalog has loaded. DirectoryInfo.Create
            // also creates missing parent folders and does nothing if the folder already exists.
            outputDirectory.Create();

            var creator = new ScriptsFolderCreator();

            ScriptsFolderCreator.ScriptsFolderCreateResult result;
            if (settings.Quiet)
            {
                // Creation runs on the thread pool in both modes; only the non-quiet path passes a
                // reporter for status updates.
                result = await Task.Run(() => creator.Create(schema.Catalog, folderOptions, outputDirectory));
            }
            else
            {
                result = await AnsiConsole.Status()
                    .Spinner(Spinner.Known.Dots)
                    .StartAsync("Writing scripts folder...", async ctx =>
                    {
                        Action<string> reporter = msg => ctx.Status(msg);
                        return await Task.Run(() => creator.Create(schema.Catalog, folderOptions, outputDirectory, reporter));
                    });
            }

            if (!result.Success)
            {
                AnsiConsole.MarkupLine("[red]Error:[/] scripts folder creation did not complete");
                return 2;
            }

            if (!settings.Quiet)
            {
                // Counts every .sql file under the result directory recursively, including any
                // that were already there before this run.
                var fileCount = Directory.EnumerateFiles(result.Directory.FullName, "*.sql",
                    SearchOption.AllDirectories).Count();
                AnsiConsole.MarkupLine($"[green]✓[/] Scripts folder created at [blue]{result.Directory.FullName}[/]");
                AnsiConsole.MarkupLine($"  [dim]{fileCount} .sql files[/]");
            }
            else
            {
                Console.WriteLine(result.Directory.FullName);
            }

            return 0;
        }
        catch (Exception ex)
        {
            AnsiConsole.WriteException(ex);
            return 2;
        }
    }

    internal static bool IsSupportedSource(DataSource source)
    {
        return source is DatabaseSource or SnapshotFileSource;
    }

    /// <summary>
    /// Schema names are split with TrimEntries and RemoveEmptyEntries, so "public, ,sales " yields
    /// public and sales. OrderColumnsByName is always copied, even when false. Ignore words are
    /// lowercased after trimming; comparison-only words such as comments or whitespace are not
    /// recognized here.
    /// </summary>
    internal static ScriptsFolderOptions BuildFolderOptions(ScriptsFolderSettings settings)
    {
        var options = new ScriptsFolderOptions();

        if (!string.IsNullOrWhiteSpace(settings.Schema))
        {
            foreach (var name in settings.Schema.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
            {
                options.SchemaNames.Add(name);
            }
        }

        options.ScriptingOptions.OrderColumnsByName = settings.OrderColumnsByName;

        if (!string.IsNullOrWhiteSpace(settings.Ignore))
        {
            foreach (var ignore in settings.Ignore.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
            {
                switch (ignore.ToLowerInvariant())
                {
                    case "owner":
                        options.ScriptingOptions.IgnoreOwner = true;
                        break;
                    case "tablespace":
                        options.ScriptingOptions.IgnoreTablespace = true;
                        break;
                    case "privileges":
                        options.ScriptingOptions.IgnorePrivileges = true;
                        break;
                    case "partitions":
                        options.ScriptingOptions.IgnorePartitions = true;
                        break;
                }
            }
        }

        return options;
    }
}
