/*
 * Captures a database schema into a JSON snapshot, written to a file or to standard output.
 * ExecuteAsync parses the source through EnvironmentManager and rejects anything that is not a
 * DatabaseSource. It loads the catalog with SchemaLoader, behind a spinner unless quiet is set,
 * then wraps it with host, database and UTC time in a SnapshotFile and serializes it with
 * Json.NET. Exit code 0 means the snapshot was written; 2 covers parse errors, non-database
 * sources and any other exception.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using GalteVel.Infrastructure;
using GalteVel.Services;
using Spectre.Console;
using Spectre.Console.Cli;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace GalteVel.Commands;

/// <summary>
/// Command to create a snapshot of a database for later comparison.
/// </summary>
public class SnapshotCommand : AsyncCommand<SnapshotSettings>
{
    /// <summary>
    /// Compact settings shared by every non-pretty run. Auto type names and object references emit
    /// "$type" and "$id"/"$ref" members, which ValidateCommand skips when counting tables. The
    /// Error handler marks each serialization error as handled, so Json.NET drops the failing
    /// member and keeps serializing the rest.
    /// </summary>
    private static readonly JsonSerializerSettings SerializationSettings = new()
    {
        TypeNameHandling = TypeNameHandling.Auto,
        PreserveReferencesHandling = PreserveReferencesHandling.Objects,
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.Ignore,
        Formatting = Formatting.None,
        Converters = new List<JsonConverter> { new ShortArrayConverter() },
        Error = (_, args) => args.ErrorContext.Handled = true
    };

    public override async Task<int> ExecuteAsync(CommandContext context, SnapshotSettings settings)
    {
        try
        {
            var envManager = new EnvironmentManager();
            var schemaLoader = new SchemaLoader();

            DataSource source;
            try
            {
                // Parse failures get their own catch so the user sees a one-line message rather
                // than the full exception dump from the outer catch.
                source = DataSource.Parse(settings.Source, envManager);
            }
            catch (Exception parseEx)
            {
                AnsiConsole.MarkupLine($"[red]Error:[/] {Markup.Escape(parseEx.Message)}");
                return 2;
            }

            if (source is not DatabaseSource dbSource)
            {
                AnsiConsole.MarkupLine("[red]Error:[/] Snapshot command requires a database connection");
                return 2;
            }
            
            LoadedSchema loadedSchema;
            if (settings.Quiet)
            {
                loadedSchema = await schemaLoader.LoadAsync(source);
            }
            else
            {
                loadedSchema = await AnsiConsole.Status()
                    .Spinner(Spinner.Known.Dots)
                    .StartAsync($"Capturing snapshot of {source.DisplayName}...", async ctx =>
                    {
                        // Each progress message from the loader replaces the spinner's status
                        // text.
                        var progress = new Progress<string>(msg => ctx.Status(msg));
                        return await schemaLoader.LoadAsync(source, progress: progress);
                    });
            }

            var snapshot = new SnapshotFile
            {
                CreatedAt = DateTime.UtcNow,
                HostName = dbSource.GetConnectionBuilder().Host,
                DatabaseName = dbSource.GetConnectionBuilder().Database,
                Catalog = loadedSchema.Catalog
            };

            // Pretty output builds an indented copy of the shared settings; every other option
            // must match SerializationSettings so both forms read back alike.
            var serializerSettings = settings.Pretty
                ? new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                    PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                    Formatting = Formatting.Indented,
                    Converters = new List<JsonConverter> { new ShortArrayConverter() },
                    Error = (_, args) => args.ErrorContext.Handled = true
                }
                : SerializationSettings;

            var json = JsonConvert.SerializeObject(snapshot, serializerSettings);

            // Without an output file the JSON goes to plain stdout so it can be piped; quiet only
            // suppresses the save confirmation.
            if (!string.IsNullOrEmpty(settings.OutputFile))
            {
                await File.WriteAllTextAsync(settings.OutputFile, json);
                if (!settings.Quiet)
                {
                    // The size is read back from disk after the write has finished.
                    var fileInfo = new FileInfo(settings.OutputFile);
                    AnsiConsole.MarkupLine($"[green]✓[/] Snapshot saved to [blue]{settings.OutputFile}[/]");
                    AnsiConsole.MarkupLine($"  [dim]Size: {FormatBytes(fileInfo.Length)}[/]");
                }
            }
            else
            {
                Console.WriteLine(json);
            }

            return 0;
        }
        catch (Exception ex)
        {
            AnsiConsole.WriteException(ex, ExceptionFormats.Default);
            return 2;
        }
    }

    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or GB is reached, then formats with one
    /// decimal in the current culture: 1536 gives "1.5 KB", 500 gives "500.0 B", and 2 TB stays at
    /// "2,048.0 GB".
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        string[] sizes = { "B", "KB", "MB", "GB" };
        int order = 0;
        decimal len = bytes;
        
        while (len >= 1024 && order < sizes.Length - 1)
        {
            order++;
            len /= 1024;
        }
        
        return $"{len:N1} {sizes[order]}";
    }
}
